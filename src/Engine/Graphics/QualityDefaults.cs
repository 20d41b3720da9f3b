/*
 * Picks a default PC quality tier and screen resolution from the graphics card the game is running
 * on. GetDefaultQualityBasedOnGraphicsCard searches a fixed table of presets twice. The first pass
 * looks for an entry whose DeviceId equals the reported device ID. The second looks for an entry
 * whose Name occurs inside the reported device name, ignoring case. In each pass the first entry
 * in table order wins, so the order of the table decides which preset a card gets. When neither
 * pass matches, the result is null and the caller has to choose its own default.
 */
using UnityEngine;
using System;

namespace Engine.Graphics
{
    /// <summary>
    /// The class holds only static state, the preset table built by its field initializer and one
    /// lookup method, and nothing here modifies the table's rows.
    /// </summary>
    public sealed class QualityDefaults
    {
        /// <summary>
        /// Represents one table row. Rows are returned directly from the table, so a caller that
        /// writes to a returned preset's fields changes what later lookups return.
        /// </summary>
        public class QualityPreset
        {
            /// <summary>
            /// This is matched as a case-insensitive substring of the device name, not as a whole
            /// name, so a short value such as a family prefix matches every name that contains it.
            /// </summary>
            public string Name;
            /// <summary>
            /// Entries that omit this keep the int default of 0. If the reported ID is ever 0, the
            /// ID pass returns the first entry without a DeviceId before any name is checked.
            /// </summary>
            public int DeviceId;
            /// <summary>
            /// Only Low, Medium, High and Ultra appear in the table; Custom is never assigned.
            /// </summary>
            public QualityPresetsPC Quality;
            /// <summary>
            /// In every row but one, each tier pairs with a single resolution: Low with 1280x720,
            /// Medium with 1366x768, High with 1680x1050 and Ultra with 1920x1080. The
            /// second-to-last row pairs Medium with 1280x720.
            /// </summary>
            public int ScreenWidth;
            public int ScreenHeight;
        }

        /// <summary>
        /// Order matters in both passes. Several DeviceId values appear in more than one row, and
        /// the ID pass returns the earlier row, so a later row with a repeated ID can only be
        /// returned by the name pass. Where one name contains another, the longer one is listed
        /// first. For example, a device name holding "gtx 660 ti" reaches the "GTX 660 Ti" row
        /// before the "GTX 660" row, which would otherwise catch it. Short prefixes ending in a
        /// space, and the last two rows, act as catch-alls, so they have to stay after the specific
        /// rows of the same family.
        /// </summary>
        private static QualityPreset[] m_qualityPresets = new QualityPreset[]
        {
            new QualityPreset() { Name = "GTX 480", DeviceId = 1728, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "GTX 465", DeviceId = 1732, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "GTX 470", DeviceId = 1741, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "GTX 460", DeviceId = 3618, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "GTX 460", DeviceId = 3620, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "GT 630", DeviceId = 3840, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "GT 640", DeviceId = 4033, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "GTX Titan Z", DeviceId = 4097, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 780", DeviceId = 4100, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 580", DeviceId = 4224, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "GTX 570", DeviceId = 4230, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "GTX 680", DeviceId = 4480, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 660 Ti", DeviceId = 4483, Quality = QualityPresetsPC.High, ScreenWidth = 1680, ScreenHeight = 1050 },
            new QualityPreset() { Name = "GTX 660", DeviceId = 4544, Quality = QualityPresetsPC.High, ScreenWidth = 1680, ScreenHeight = 1050 },
            new QualityPreset() { Name = "GTX 770", DeviceId = 4484, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 760", DeviceId = 4487, Quality = QualityPresetsPC.High, ScreenWidth = 1680, ScreenHeight = 1050 },
            new QualityPreset() { Name = "GTX 670", DeviceId = 4489, Quality = QualityPresetsPC.High, ScreenWidth = 1680, ScreenHeight = 1050 },
            new QualityPreset() { Name = "GTX 650 Ti", DeviceId = 4550, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "GTX 650", DeviceId = 4038, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "GTX 650", DeviceId = 4552, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "GTX 560 Ti", DeviceId = 4608, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "GT 730", DeviceId = 4743, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "GTX 750 Ti", DeviceId = 4992, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "GTX 750", DeviceId = 4993, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "GTX 980 Ti", DeviceId = 6088, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 980", DeviceId = 5056, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 970", DeviceId = 5058, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 960", DeviceId = 5121, Quality = QualityPresetsPC.High, ScreenWidth = 1680, ScreenHeight = 1050 },
            new QualityPreset() { Name = "GTX 950", Quality = QualityPresetsPC.High, ScreenWidth = 1680, ScreenHeight = 1050 },
            new QualityPreset() { Name = "GTX Titan X", DeviceId = 6082, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 1080", DeviceId = 7040, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 1070", DeviceId = 7041, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 1060", DeviceId = 7171, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "GTX 1050", Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
        
            new QualityPreset() { Name = "R7 250", DeviceId = 26128, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "R7 240", DeviceId = 26131, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "R7 360", DeviceId = 26207, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 6970", DeviceId = 26392, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 6950", DeviceId = 26393, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 6990", DeviceId = 26397, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 6870", DeviceId = 26424, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 6850", DeviceId = 26425, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 6670", DeviceId = 26456, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "HD 5570", DeviceId = 26463, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "HD 7970", DeviceId = 26520, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "HD 7850", DeviceId = 26649, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 7770", DeviceId = 26685, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 7750", DeviceId = 26687, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "HD 5870", DeviceId = 26776, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 5970", DeviceId = 26780, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 5770", DeviceId = 26808, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "HD 6770", DeviceId = 26810, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "HD 6750", DeviceId = 26815, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "HD 5670", DeviceId = 26840, Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "HD 7950", DeviceId = 26522, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "HD 79", Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "HD 78", Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 69", Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "HD 68", Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 67", Quality = QualityPresetsPC.Low, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "HD 58", Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "HD 59", Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "R9 280 X", DeviceId = 26520, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 280", DeviceId = 26522, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 380", DeviceId = 26937, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 390 X", DeviceId = 26544, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 390", DeviceId = 26545, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 290 X", DeviceId = 26544, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R7 370", DeviceId = 26641, Quality = QualityPresetsPC.High, ScreenWidth = 1680, ScreenHeight = 1050 },
            new QualityPreset() { Name = "R7 265", DeviceId = 26649, Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "R7 ", Quality = QualityPresetsPC.High, ScreenWidth = 1680, ScreenHeight = 1050 },
            new QualityPreset() { Name = "R9 280", DeviceId = 26937, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 285", DeviceId = 26937, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 FURY X", DeviceId = 29440, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 NANO", DeviceId = 29440, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 FURY", DeviceId = 29440, Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "R9 ", Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "RX 460", Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 },
            new QualityPreset() { Name = "RX 470", Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },
            new QualityPreset() { Name = "RX 480", Quality = QualityPresetsPC.Ultra, ScreenWidth = 1920, ScreenHeight = 1080 },

            new QualityPreset() { Name = "Intel ", Quality = QualityPresetsPC.Medium, ScreenWidth = 1280, ScreenHeight = 720 },
            new QualityPreset() { Name = "Radeon HD ", Quality = QualityPresetsPC.Medium, ScreenWidth = 1366, ScreenHeight = 768 }
        };

        /// <summary>
        /// Reads the reported device ID and name from SystemInfo on every call and caches nothing,
        /// so repeated calls repeat both scans over the table.
        /// </summary>
        public static QualityPreset GetDefaultQualityBasedOnGraphicsCard()
        {
            // Only this number is compared against DeviceId and no vendor ID is read, so cards
            // from different vendors that report the same number would match the same row.
            int deviceId = SystemInfo.graphicsDeviceID;
            // The name is lowered again for every row in the name pass; its original casing is
            // kept for the log lines.
            string deviceName = SystemInfo.graphicsDeviceName;

            // Each pass is a linear scan that stops at the first hit, so one lookup costs at most
            // two full passes over the table.
            int qualityPresetCount = m_qualityPresets.Length;

            // first check device id for a match
            for ( int i = 0; i < qualityPresetCount; ++i )
            {
                // if device matches use it
                if ( m_qualityPresets[ i ].DeviceId == deviceId )
                {
                    // The log shows the device's own reported name, not the matched row's Name.
                    Debug.Log( "Found known GPU " + deviceName + " with screen resolution default of " + m_qualityPresets[ i ].ScreenWidth + "x" + m_qualityPresets[ i ].ScreenHeight );

                    // An ID match returns at once, so a name match anywhere in the table is never
                    // considered for this device.
                    return m_qualityPresets[ i ];
                }
            }

            // If device id didn't match fall back on name checking
            for ( int i = 0; i < qualityPresetCount; ++i )
            {
                // if device matches use it
                if ( deviceName.ToLower().Contains( m_qualityPresets[ i ].Name.ToLower() ) )
                {
                    // This point is reached only when no row's DeviceId equals the reported ID.
                    // Both strings are lowered before Contains, which makes the match
                    // case-insensitive. For example, a name that contains "r7 " but none of the
                    // listed R7 model numbers, with an unlisted ID, falls through to the "R7 " row
                    // and gets High at 1680x1050.
                    Debug.Log( "Found name matched GPU " + deviceName + " with screen resolution default of " + m_qualityPresets[ i ].ScreenWidth + "x" + m_qualityPresets[ i ].ScreenHeight );

                    // Returns the first row, in table order, whose Name is contained in the device
                    // name.
                    return m_qualityPresets[ i ];
                }
            }

            // Null means neither pass matched, and callers have to supply their own fallback tier
            // and resolution.
            return null;
        }
    }
}
