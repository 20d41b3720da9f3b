/*
 * Collects debug visualisations into named groups that can be nested, then either passes them to
 * DebugRenderRecorder (the Record methods, in world or screen space) or draws them at once through
 * UnityEngine.Debug (the Draw methods). Begin and End move through a tree of Entry nodes rooted at
 * "All". They cache in static fields whether the current group and all of its ancestors are
 * enabled, and which colour the group uses; most draw calls read that cache before drawing.
 * Initialise must run before the first Begin or End, because both read the current entry, and each
 * Begin is expected to be closed by an End. While no group is open, the current entry is a
 * separate node named "Ungrouped".
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Engine
{
    //Utility class for drawing a variety of debug visualisations,
    //either in the world or in screenspace
    public static class DebugDraw
    {
        /// <summary>
        /// A node in the group tree, one per distinct name under a given parent. It holds that
        /// group's switch, fold state and colour, plus links up to its parent and down to its
        /// children.
        /// </summary>
        public class Entry
        {
            /// <summary>
            /// Short name, and also the key under which the parent's Subgroups stores this entry.
            /// </summary>
            public string Name;
            /// <summary>
            /// Dot-joined path from the root, fixed at construction. A group "Ai" under the root
            /// "All" gets "All.Ai", and its child "Path" gets "All.Ai.Path".
            /// </summary>
            public string FullName;
            /// <summary>
            /// This group's own switch. Whether drawing really happens also depends on every
            /// ancestor; see CalculateActive.
            /// </summary>
            public bool Enabled;
            public bool Foldout;
            public UnityEngine.Color Color;
            /// <summary>
            /// Set to true by Begin when a caller passes a colour for a group that already exists.
            /// </summary>
            public bool EnforcedColor;
            /// <summary>
            /// Null only for the root, which is what ends the upward walks in CalculateFullName and
            /// CalculateActive.
            /// </summary>
            public Entry Parent;
            /// <summary>
            /// Children keyed and sorted by name. It stays null until the first AddChild, so
            /// anything reading it must check for null first, as Begin does.
            /// </summary>
            public SortedDictionary<string, Entry> Subgroups;

            public Entry(string name, Entry parent, bool enabledByDefault)
            {
                Parent = parent;
                Name = name;
                Color = UnityEngine.Color.white;
                Enabled = enabledByDefault;
                Foldout = true;
                EnforcedColor = false;
                Subgroups = null;

                // Computed last because it reads Parent and Name, so both must be assigned first.
                // The parent's FullName is already set, because the parent was built by this same
                // constructor.
                FullName = CalculateFullName();
            }
            /// <summary>
            /// Adds or replaces a child. A second child with the same Name overwrites the earlier
            /// one under that key.
            /// </summary>
            public void AddChild(Entry entry)
            {
                // Creates the dictionary lazily, so leaf groups never allocate one.
                if(Subgroups == null)
                {
                    Subgroups = new SortedDictionary<string, Entry>();
                }
                Subgroups[entry.Name] = entry;
            }
            /// <summary>
            /// The root returns its bare name. Any other node prefixes the FullName its parent
            /// stored at construction, so the result holds the whole chain without walking it.
            /// </summary>
            public string CalculateFullName()
            {
                if(Parent == null)
                {
                    return Name;
                }
                return Parent.FullName + "." + Name;
            }
            public void SaveEnabled()
            {
            }
            public void SaveFoldout()
            {
            }
            public void SaveColor()
            {
            }
            /// <summary>
            /// Each setter stores the new value and then calls the matching Save method, so the two
            /// always happen together.
            /// </summary>
            public void SetEnabled(bool enabled)
            {
                Enabled = enabled;
                SaveEnabled();
            }
            public void SetColor(UnityEngine.Color color)
            {
                Color = color;
                SaveColor();
            }
            public void SetFoldout(bool foldout)
            {
                Foldout = foldout;
                SaveFoldout();
            }
            /// <summary>
            /// Walks from this entry up through the Parent links and returns false at the first
            /// disabled node. A group therefore draws only if it and every ancestor are enabled.
            /// For example, All on, Ai off and Ai.Path on gives false for Ai.Path.
            /// </summary>
            public bool CalculateActive()
            {
                for(Entry entry = this; entry != null; entry = entry.Parent)
                {
                    if (!entry.Enabled)
                        return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Cached result of CalculateActive for the current group, refreshed by Begin and End. It
        /// is true before any group has been opened.
        /// </summary>
        private static bool m_drawEnabled = true;
        /// <summary>
        /// Cached colour of the current group. World-space Record calls and the DrawLine overload
        /// without a colour use it when the caller passes default(Color).
        /// </summary>
        private static UnityEngine.Color m_drawColor = UnityEngine.Color.white;
        /// <summary>
        /// Root of the tree, named "All". Every group opened by Begin hangs below it.
        /// </summary>
        private static Entry m_rootEntry = null;
        /// <summary>
        /// Current entry while no group is open. Its Parent is the root, but Initialise does not
        /// add it to the root's Subgroups.
        /// </summary>
        private static Entry m_ungroupedEntry = null;
        /// <summary>
        /// Group that Begin adds children to, and whose state the draw calls read.
        /// </summary>
        private static Entry m_currentEntry = null;
        /// <summary>
        /// Number of Begin calls that have not yet been closed; Begin stops adding levels at 20.
        /// </summary>
        private static int m_recursionLevel;

        /// <summary>
        /// Calls to this method, and to every other method marked Conditional, are removed at
        /// compile time together with their argument expressions, unless the calling code defines
        /// ENABLE_DEBUG_DRAW.
        /// </summary>
        [Conditional("ENABLE_DEBUG_DRAW")]
        // Begins a debug draw group - groups can be nested.
        public static void Begin(string debugGroup, bool enabledByDefault = true, UnityEngine.Color? color = null)
        {
            // At a depth of 20 or more, Begin returns before touching the current group, the
            // cached state or the counter.
            if (m_recursionLevel >= 20.0f)
            {
                return;
            }
            // Leaving the ungrouped state, so a top-level group is created as a child of the root,
            // not of Ungrouped.
            if(m_currentEntry == m_ungroupedEntry)
            {
                m_currentEntry = m_rootEntry;
            }
            Entry entry = null;
            // A child with the same name is reused, so repeated Begin calls each frame share one
            // Entry and its switches. A colour argument is applied, and marked as enforced, only
            // on this path.
            if (m_currentEntry.Subgroups != null && m_currentEntry.Subgroups.ContainsKey(debugGroup))
            {
                entry = m_currentEntry.Subgroups[debugGroup];
                if (color.HasValue)
                {
                    entry.Color = color.Value;
                    entry.EnforcedColor = true;
                }
            }
            else
            {
                // A new group gets enabledByDefault as its switch and the white colour from the
                // Entry constructor. Later calls for the same name ignore the enabledByDefault
                // flag.
                entry = new Entry(debugGroup, m_currentEntry, enabledByDefault);
                m_currentEntry.AddChild(entry);
            }            
            m_currentEntry = entry;
            // Refreshes the cache so that draw calls inside the group follow its ancestors'
            // switches and use its colour.
            m_drawEnabled = m_currentEntry.CalculateActive();
            m_drawColor = m_currentEntry.Color;
            ++m_recursionLevel;
        }


        /// <summary>
        /// Moves the current group one level up and updates the cached state. It relies on a
        /// matching Begin, because it reads the current entry and lowers the depth counter.
        /// </summary>
        [Conditional("ENABLE_DEBUG_DRAW")]
        // End a debug draw group
        public static void End()
        {
            if (m_currentEntry.Parent != null)
            {
                m_currentEntry = m_currentEntry.Parent;
            }
            // Reaching the root means a top-level group was just closed, so the default Ungrouped
            // state is restored.
            if(m_currentEntry == m_rootEntry)
            {
                m_currentEntry = m_ungroupedEntry;
            }
            // Recomputed from the new current entry, so leaving a disabled group turns drawing
            // back on if the outer group is active.
            m_drawEnabled = m_currentEntry.CalculateActive();
            m_drawColor = m_currentEntry.Color;
            --m_recursionLevel;
        }
        /// <summary>
        /// Builds the root and Ungrouped entries, makes Ungrouped current and resets the depth. It
        /// is itself Conditional, so without ENABLE_DEBUG_DRAW the call is removed and the entry
        /// fields stay null.
        /// </summary>
        [Conditional("ENABLE_DEBUG_DRAW")]
        private static void Initialise()
        {
            m_rootEntry = new Entry("All", null, true);
            m_ungroupedEntry = new Entry("Ungrouped", m_rootEntry, true);
            m_currentEntry = m_ungroupedEntry;//Ungrouped group is default when nothing explicitly selected
            m_recursionLevel = 0;
        }

        /// <summary>
        /// Builds a key string by prefixing a group's FullName, for example "DebugDraw.All.Ai".
        /// </summary>
        private static string GetEditorPrefEnabledName(string fullGroupName)
        {
            return "DebugDraw." + fullGroupName;
        }

        private static string GetEditorPrefFoldoutName(string fullGroupName)
        {
            return "DebugDrawFoldout." + fullGroupName;
        }

        private static string GetEditorPrefColourName(string fullGroupName)
        {
            return "DebugDrawColour." + fullGroupName;
        }

        /// <summary>
        /// Shared gate for most Record methods. It returns false when the current group is
        /// inactive, after recording the filler line described below.
        /// </summary>
        private static bool RecordEnabled()
        {
            if (!m_drawEnabled)
            {
                //draw a filler line to make sure the lines rendered stays in sync with the lines expected.
                //this can bee seen as a 0 length black line somewhere in the world
                DebugRenderRecorder.Instance().RecordWorldLine(UnityEngine.Vector3.zero, UnityEngine.Vector3.zero, UnityEngine.Color.black);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hands the mesh, transform and optional material straight to the recorder, gated only by
        /// the current group's state.
        /// </summary>
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void RecordMesh(UnityEngine.Mesh mesh, GenericTransform genTransform, UnityEngine.Material material = null)
        {
            if (!RecordEnabled()) return;
            DebugRenderRecorder.Instance().RecordMesh(mesh, genTransform, material);
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a line in 3D space
        public static void RecordLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color)
        {
            if (!RecordEnabled()) return;
            // default(Color) is all zeros (transparent black), so passing it means "use the
            // current group's colour". A line in exactly that colour cannot be requested this way.
            color = (color == default(UnityEngine.Color))? m_drawColor : color;
            DebugRenderRecorder.Instance().RecordWorldLine(start, end, color); 
        }

        //Plot a ray in 3D space starting at the provided position
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void RecordRay(UnityEngine.Vector3 start, UnityEngine.Vector3 ray, UnityEngine.Color color) 
        {
            // The end point is start + ray, so ray carries both the direction and the length.
            if (!RecordEnabled()) return;
            color = (color == default(UnityEngine.Color))? m_drawColor : color;
            DebugRenderRecorder.Instance().RecordWorldLine(start, start + ray, color);
        }

        //Plot a box in 3D space
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void RecordBox(UnityEngine.Vector3 centre, UnityEngine.Quaternion rotation, UnityEngine.Vector3 extents ,UnityEngine.Color color)
        {
            if (!RecordEnabled()) return;
            color = (color == default(UnityEngine.Color))? m_drawColor : color;
            // extents is the full size along each local axis and is halved here. For example,
            // extents (2,4,6) gives half-vectors of length 1, 2 and 3 along the rotated right, up
            // and forward axes.
            UnityEngine.Vector3 rotatedRight = rotation*(UnityEngine.Vector3.right*extents.x*0.5f);
            UnityEngine.Vector3 rotatedUp = rotation*(UnityEngine.Vector3.up*extents.y*0.5f);
            UnityEngine.Vector3 rotatedForward = rotation*(UnityEngine.Vector3.forward*extents.z*0.5f);
            // Corners by sign pattern: v0 to v3 have +up (top face) and v4 to v7 have -up. Within
            // each half, the right and forward signs alternate in the same order.
            UnityEngine.Vector3 v0 = centre + rotatedRight+rotatedUp+rotatedForward;
            UnityEngine.Vector3 v1 = centre + rotatedRight+rotatedUp-rotatedForward;
            UnityEngine.Vector3 v2 = centre - rotatedRight+rotatedUp+rotatedForward;
            UnityEngine.Vector3 v3 = centre - rotatedRight+rotatedUp-rotatedForward;
            UnityEngine.Vector3 v4 = centre + rotatedRight-rotatedUp+rotatedForward;
            UnityEngine.Vector3 v5 = centre + rotatedRight-rotatedUp-rotatedForward;
            UnityEngine.Vector3 v6 = centre - rotatedRight-rotatedUp+rotatedForward;
            UnityEngine.Vector3 v7 = centre - rotatedRight-rotatedUp-rotatedForward;
            DebugRenderRecorder recorder = DebugRenderRecorder.Instance();
            // Four top-face edges, then four vertical edges (v0 to v4 through v3 to v7), then four
            // bottom-face edges: twelve in all.
            recorder.RecordWorldLine(v0, v2, color);
            recorder.RecordWorldLine(v0, v1, color);
            recorder.RecordWorldLine(v2, v3, color);
            recorder.RecordWorldLine(v1, v3, color);
            recorder.RecordWorldLine(v0, v4, color);
            recorder.RecordWorldLine(v1, v5, color);
            recorder.RecordWorldLine(v2, v6, color);
            recorder.RecordWorldLine(v3, v7, color);
            recorder.RecordWorldLine(v4, v6, color);
            recorder.RecordWorldLine(v4, v5, color);
            recorder.RecordWorldLine(v6, v7, color);
            recorder.RecordWorldLine(v7, v5, color);
        }


        /// <summary>
        /// Unlike its neighbours, this has no Conditional attribute, so calls to it stay compiled
        /// in. It checks m_drawEnabled directly and just returns when the group is inactive, and it
        /// falls back to white rather than to the group colour.
        /// </summary>
        public static void RecordCircle(UnityEngine.Vector3 position, UnityEngine.Vector3 up, UnityEngine.Color color, float radius = 1.0f)
        {
            if (!m_drawEnabled) return;
            UnityEngine.Vector3 _up = up.normalized*radius;
            // Slerping halfway between _up and its opposite gives a vector at right angles to _up
            // with the same length. That vector and the cross product below form the plane of the
            // circle.
            UnityEngine.Vector3 _forward = UnityEngine.Vector3.Slerp(_up, -_up, 0.5f);
            UnityEngine.Vector3 _right = UnityEngine.Vector3.Cross(_up, _forward).normalized*radius;

            // The matrix starts as all zeros, so only the three basis columns set below are
            // non-zero and MultiplyPoint3x4 adds no translation. A point (cos a, 0, sin a) maps to
            // cos a * _right + sin a * _forward, which lies in the plane perpendicular to up.
            UnityEngine.Matrix4x4 matrix = new UnityEngine.Matrix4x4();

            matrix.SetColumn(0, _right);
            matrix.SetColumn(1, _up);
            matrix.SetColumn(2, _forward);

            UnityEngine.Vector3 lineEnd = position + matrix.MultiplyPoint3x4(new UnityEngine.Vector3(UnityEngine.Mathf.Cos(0), 0, UnityEngine.Mathf.Sin(0)));
            UnityEngine.Vector3 nextPoint = UnityEngine.Vector3.zero;

            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;

            // 360 / 36 is integer division, giving 10 degrees. i runs from 0 to 36, so the last
            // point returns to angle 0 and closes the loop. The i = 0 pass records a segment of
            // zero length, because lineEnd already sits at angle 0.
            for (var i = 0; i <= 36; i++){

                nextPoint.x = UnityEngine.Mathf.Cos ( (((float)i) * (360 / 36) ) * UnityEngine.Mathf.Deg2Rad);
                nextPoint.z = UnityEngine.Mathf.Sin ( (((float)i) * (360 / 36) ) * UnityEngine.Mathf.Deg2Rad);
                nextPoint.y = 0;

                nextPoint = position + matrix.MultiplyPoint3x4(nextPoint);

                DebugRenderRecorder.Instance().RecordWorldLine(lineEnd, nextPoint, color);
                lineEnd = nextPoint;
            }
        }

        /// <summary>
        /// Also has no Conditional attribute. It draws three RecordCircle rings of 37 segments
        /// each: one at start, one at end with the normal flipped, and one at the midpoint. No
        /// lines join the rings.
        /// </summary>
        public static void RecordCylinder(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float radius = 1)
        {
            if (!RecordEnabled()) return;
            color = (color == default(UnityEngine.Color))? m_drawColor : color;
            UnityEngine.Vector3 up = (end - start).normalized * radius;
            UnityEngine.Vector3 forward = UnityEngine.Vector3.Slerp(up, -up, 0.5f);
            UnityEngine.Vector3 right = UnityEngine.Vector3.Cross(up, forward).normalized * radius;
            RecordCircle(start, up, color, radius);
            RecordCircle(end, -up, color, radius);
            RecordCircle((start+end)*0.5f, up, color, radius);
        }

        //Plot a string in 3D space
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void RecordWorldString(UnityEngine.Vector3 pos, string str, UnityEngine.Color color)
        {
            // Records every time: there is no group gate and no colour substitution.
            DebugRenderRecorder.Instance().RecordWorldString(pos, str, color);
        }

        //Plot a line on the screen 
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void RecordScreenLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end,UnityEngine.Color color)
        {
            if (!RecordEnabled()) return;
            // Screen-space calls fall back to white, not to the group colour.
            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;
            DebugRenderRecorder.Instance().RecordScreenLine(start, end, color);
        }
        
        //plot a ray on the screen starting at the provided position
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void RecordScreenRay(UnityEngine.Vector3 start, UnityEngine.Vector3 ray ,UnityEngine.Color color)
        {
            if (!RecordEnabled()) return;
            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;
            // As with RecordRay, the end point is start + ray.
            DebugRenderRecorder.Instance().RecordScreenLine(start, start + ray, color);
        }
        

        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void RecordScreenRayXZ(UnityEngine.Vector3 start, UnityEngine.Vector3 ray ,UnityEngine.Color color)
        {
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a box on the screen
        public static void RecordScreenBox(UnityEngine.Vector3 centre, UnityEngine.Quaternion rotation, UnityEngine.Vector3 extents ,UnityEngine.Color color)
        {
            if (!RecordEnabled()) return;
            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;
            // Same corner layout and edge order as RecordBox; the half-sizes come from dividing by
            // 2 instead of multiplying by 0.5.
            UnityEngine.Vector3 rotatedRight = rotation*UnityEngine.Vector3.right*extents.x/2;
            UnityEngine.Vector3 rotatedUp = rotation*UnityEngine.Vector3.up*extents.y/2;
            UnityEngine.Vector3 rotatedForward = rotation*UnityEngine.Vector3.forward*extents.z/2;
            UnityEngine.Vector3 v0 = centre + rotatedRight + rotatedUp + rotatedForward;
            UnityEngine.Vector3 v1 = centre + rotatedRight + rotatedUp - rotatedForward;
            UnityEngine.Vector3 v2 = centre - rotatedRight + rotatedUp + rotatedForward;
            UnityEngine.Vector3 v3 = centre - rotatedRight + rotatedUp - rotatedForward;
            UnityEngine.Vector3 v4 = centre + rotatedRight - rotatedUp + rotatedForward;
            UnityEngine.Vector3 v5 = centre + rotatedRight - rotatedUp - rotatedForward;
            UnityEngine.Vector3 v6 = centre - rotatedRight - rotatedUp + rotatedForward;
            UnityEngine.Vector3 v7 = centre - rotatedRight - rotatedUp - rotatedForward;
            DebugRenderRecorder recorder = DebugRenderRecorder.Instance();
            // Same twelve edges as RecordBox, recorded as screen lines.
            recorder.RecordScreenLine(v0, v2, color);
            recorder.RecordScreenLine(v0, v1, color);
            recorder.RecordScreenLine(v2, v3, color);
            recorder.RecordScreenLine(v1, v3, color);
            recorder.RecordScreenLine(v0, v4, color);
            recorder.RecordScreenLine(v1, v5, color);
            recorder.RecordScreenLine(v2, v6, color);
            recorder.RecordScreenLine(v3, v7, color);
            recorder.RecordScreenLine(v4, v6, color);
            recorder.RecordScreenLine(v4, v5, color);
            recorder.RecordScreenLine(v6, v7, color);
            recorder.RecordScreenLine(v7, v5, color);
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void RecordScreenBoxXZ(UnityEngine.Vector3 centre, UnityEngine.Quaternion rotation, UnityEngine.Vector3 extents ,UnityEngine.Color color)
        {
            UnityEngine.Quaternion rot90OnX = UnityEngine.Quaternion.AngleAxis(-90, UnityEngine.Vector3.right);
            rotation = rot90OnX * rotation;
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a circle on the screen
        public static void RecordScreenCircle(UnityEngine.Vector3 position,float radius,UnityEngine.Color color)
        {
            if (!RecordEnabled()) return;
            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;

            DebugRenderRecorder recorder = DebugRenderRecorder.Instance();

            // The circle lies in the screen's x/y plane and starts at position + (radius, 0, 0).
            // The loop takes 16 steps of 22.5 degrees; float division is used here.
            UnityEngine.Vector3 lineEnd = position + radius*new UnityEngine.Vector3(UnityEngine.Mathf.Cos(0), 0, UnityEngine.Mathf.Sin(0));
            UnityEngine.Vector3 nextPoint = UnityEngine.Vector3.zero;                           
            // i runs from 0 to 16, so the first pass is a segment of zero length and the last
            // closes the loop back at angle 0.
            for (var i = 0;i<=16;i++){
                nextPoint.x = UnityEngine.Mathf.Cos ( (((float)i) * (360.0f / 16) ) * UnityEngine.Mathf.Deg2Rad);
                nextPoint.y = UnityEngine.Mathf.Sin ( (((float)i) * (360.0f / 16) ) * UnityEngine.Mathf.Deg2Rad);
                nextPoint.z = 0;

                nextPoint = position + radius*nextPoint;

                recorder.RecordScreenLine(lineEnd, nextPoint, color);
                lineEnd = nextPoint;
            }
        }
        
        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a circle on the screen on screenXZ-plane
        public static void RecordScreenCircleXZ(UnityEngine.Vector3 position,float radius,UnityEngine.Color color)
        {
            if (!RecordEnabled()) return;
            
        }

        //Plot a string in screenspace 
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void RecordScreenStringXZ(UnityEngine.Vector3 pos, string str ,UnityEngine.Color color)
        {
            if (!RecordEnabled()) return;
            // Maps a world-style position onto the screen by using x as screen x and z as screen
            // y, dropping y. For example, (10, 5, 3) becomes (10, 3, 0). The colour is passed
            // through unchanged.
            DebugRenderRecorder.Instance().RecordScreenString(new UnityEngine.Vector3(pos.x, pos.z, 0), str, color);
        }

        /// <summary>
        /// The Draw methods bypass the recorder and call UnityEngine.Debug directly; duration and
        /// depthTest are handed to it as given.
        /// </summary>
        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a debug point in 3D space, as a cross made of 3 debug lines of evenly distributed components
        public static void DrawPoint(UnityEngine.Vector3 position, UnityEngine.Color color, float scale = 1.0f, float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;
            // Each ray starts half a scale along one positive axis and runs one full scale back,
            // so the three strokes are centred on position. With scale 1, each stroke spans -0.5
            // to +0.5 on its axis.
            UnityEngine.Debug.DrawRay(position + UnityEngine.Vector3.up * (scale * 0.5f), -UnityEngine.Vector3.up * scale, color,duration,depthTest);
            UnityEngine.Debug.DrawRay(position + UnityEngine.Vector3.right * (scale * 0.5f), -UnityEngine.Vector3.right * scale, color,duration,depthTest);
            UnityEngine.Debug.DrawRay(position + UnityEngine.Vector3.forward * (scale * 0.5f), -UnityEngine.Vector3.forward * scale, color,duration,depthTest);
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawPoint(UnityEngine.Vector3 position, float scale = 1.0f, float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a line in 3D space
        public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float duration = 0, bool depthTest = true) 
        {
            if (!m_drawEnabled) return;
            // Falls back to white when the caller passes default(Color).
            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;
            UnityEngine.Debug.DrawLine(start, end, color, duration, depthTest); 
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawLine(UnityEngine.Vector3 start, UnityEngine.Vector3 end, float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            // This overload has no colour parameter and always draws in the current group's
            // colour.
            UnityEngine.Debug.DrawLine(start, end, m_drawColor, duration, depthTest);
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a box in 3D space
        public static void DrawBox(UnityEngine.Vector3 centre, UnityEngine.Quaternion rotation, UnityEngine.Vector3 extents ,UnityEngine.Color color, float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            // Same half-size construction and corner layout as RecordBox. Here the colour is
            // passed through without substitution.
            UnityEngine.Vector3 rotatedRight = rotation*UnityEngine.Vector3.right*extents.x/2;
            UnityEngine.Vector3 rotatedUp = rotation*UnityEngine.Vector3.up*extents.y/2;
            UnityEngine.Vector3 rotatedForward = rotation*UnityEngine.Vector3.forward*extents.z/2;
            UnityEngine.Vector3 v0 = centre + rotatedRight + rotatedUp + rotatedForward;
            UnityEngine.Vector3 v1 = centre + rotatedRight + rotatedUp - rotatedForward;
            UnityEngine.Vector3 v2 = centre - rotatedRight + rotatedUp + rotatedForward;
            UnityEngine.Vector3 v3 = centre - rotatedRight + rotatedUp - rotatedForward;
            UnityEngine.Vector3 v4 = centre + rotatedRight - rotatedUp + rotatedForward;
            UnityEngine.Vector3 v5 = centre + rotatedRight - rotatedUp - rotatedForward;
            UnityEngine.Vector3 v6 = centre - rotatedRight - rotatedUp + rotatedForward;
            UnityEngine.Vector3 v7 = centre - rotatedRight - rotatedUp - rotatedForward;
            // Same twelve edges, in the same order as RecordBox.
            UnityEngine.Debug.DrawLine(v0, v2, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v0, v1, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v2, v3, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v1, v3, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v0, v4, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v1, v5, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v2, v6, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v3, v7, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v4, v6, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v4, v5, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v6, v7, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v7, v5, color, duration,depthTest);
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawBox(UnityEngine.Vector3 centre, UnityEngine.Quaternion rotation, UnityEngine.Vector3 extents ,float duration = 0, bool depthTest = true)
        {
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a bounding box in 3D space
        public static void DrawBounds(UnityEngine.Bounds bounds, UnityEngine.Color color, float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            UnityEngine.Vector3 center = bounds.center;
            // Bounds.extents are already half-sizes, so nothing is halved, and the box is
            // axis-aligned. A bounds of size (2,2,2) has extents (1,1,1), giving corners at the
            // centre plus or minus 1 on each axis.
            float x = bounds.extents.x;
            float y = bounds.extents.y;
            float z = bounds.extents.z;

            UnityEngine.Vector3 v0 = center + new UnityEngine.Vector3( x,  y,  z);
            UnityEngine.Vector3 v1 = center + new UnityEngine.Vector3( x,  y, -z);
            UnityEngine.Vector3 v2 = center + new UnityEngine.Vector3(-x,  y,  z);
            UnityEngine.Vector3 v3 = center + new UnityEngine.Vector3(-x,  y, -z);
            UnityEngine.Vector3 v4 = center + new UnityEngine.Vector3( x, -y,  z);
            UnityEngine.Vector3 v5 = center + new UnityEngine.Vector3( x, -y, -z);
            UnityEngine.Vector3 v6 = center + new UnityEngine.Vector3(-x, -y,  z);
            UnityEngine.Vector3 v7 = center + new UnityEngine.Vector3(-x, -y, -z);

            // Uses the same corner pattern and edge order as DrawBox.
            UnityEngine.Debug.DrawLine(v0, v2, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v0, v1, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v2, v3, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v1, v3, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v0, v4, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v1, v5, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v2, v6, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v3, v7, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v4, v6, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v4, v5, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v6, v7, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v7, v5, color, duration,depthTest);
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawBounds(UnityEngine.Bounds bounds, float duration = 0, bool depthTest = true)
        {
        }
        
        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a cube in 3D local space
        public static void DrawLocalCube(UnityEngine.Transform transform, UnityEngine.Vector3 size, UnityEngine.Color color, UnityEngine.Vector3 center = new UnityEngine.Vector3(),float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            // Corners are built in local space around center, then carried into world space by
            // TransformPoint, which applies the transform's position, rotation and scale. The
            // colour is used as given.
            UnityEngine.Vector3 v0 = transform.TransformPoint(center +        -size    * 0.5f);
            UnityEngine.Vector3 v1 = transform.TransformPoint(center + new UnityEngine.Vector3(size.x, -size.y, -size.z) * 0.5f);
            UnityEngine.Vector3 v2 = transform.TransformPoint(center + new UnityEngine.Vector3(size.x, -size.y,  size.z) * 0.5f);
            UnityEngine.Vector3 v3 = transform.TransformPoint(center + new UnityEngine.Vector3(-size.x, -size.y,  size.z) * 0.5f);
            UnityEngine.Vector3 v4 = transform.TransformPoint(center + new UnityEngine.Vector3(-size.x,  size.y, -size.z) * 0.5f);
            UnityEngine.Vector3 v5 = transform.TransformPoint(center + new UnityEngine.Vector3( size.x,  size.y, -size.z) * 0.5f);
            UnityEngine.Vector3 v6 = transform.TransformPoint(center +         size    * 0.5f);
            UnityEngine.Vector3 v7 = transform.TransformPoint(center + new UnityEngine.Vector3(-size.x,  size.y,  size.z) * 0.5f);

            // Here v0 to v3 go around the -y face and v4 to v7 around the +y face, so the edges
            // are the two face loops followed by the four verticals.
            UnityEngine.Debug.DrawLine(v0, v1, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v1, v2, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v2, v3, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v3, v0, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v4, v5, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v5, v6, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v6, v7, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v7, v4, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v0, v4, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v1, v5, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v2, v6, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v3, v7, color, duration,depthTest);
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawLocalCube(UnityEngine.Transform transform, UnityEngine.Vector3 size, UnityEngine.Vector3 center = new UnityEngine.Vector3(),float duration = 0, bool depthTest = true)
        {
            
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a box in 3D local space
        public static void DrawLocalCube(UnityEngine.Matrix4x4 space, UnityEngine.Vector3 size, UnityEngine.Color color, UnityEngine.Vector3 center = new UnityEngine.Vector3(),float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;
            // Same corners as the Transform overload, mapped by an affine matrix instead. This
            // overload falls back to white when the colour is default.
            UnityEngine.Vector3 v0 = space.MultiplyPoint3x4(center +        -size    * 0.5f);
            UnityEngine.Vector3 v1 = space.MultiplyPoint3x4(center + new UnityEngine.Vector3(size.x, -size.y, -size.z) * 0.5f);
            UnityEngine.Vector3 v2 = space.MultiplyPoint3x4(center + new UnityEngine.Vector3(size.x, -size.y,  size.z) * 0.5f);
            UnityEngine.Vector3 v3 = space.MultiplyPoint3x4(center + new UnityEngine.Vector3(-size.x, -size.y,  size.z) * 0.5f);
            UnityEngine.Vector3 v4 = space.MultiplyPoint3x4(center + new UnityEngine.Vector3(-size.x,  size.y, -size.z) * 0.5f);
            UnityEngine.Vector3 v5 = space.MultiplyPoint3x4(center + new UnityEngine.Vector3( size.x,  size.y, -size.z) * 0.5f);
            UnityEngine.Vector3 v6 = space.MultiplyPoint3x4(center +         size    * 0.5f);
            UnityEngine.Vector3 v7 = space.MultiplyPoint3x4(center + new UnityEngine.Vector3(-size.x,  size.y,  size.z) * 0.5f);

            UnityEngine.Debug.DrawLine(v0, v1, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v1, v2, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v2, v3, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v3, v0, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v4, v5, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v5, v6, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v6, v7, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v7, v4, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v0, v4, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v1, v5, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v2, v6, color, duration,depthTest);
            UnityEngine.Debug.DrawLine(v3, v7, color, duration,depthTest);
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawLocalCube(UnityEngine.Matrix4x4 space, UnityEngine.Vector3 size, UnityEngine.Vector3 center = new UnityEngine.Vector3(),float duration = 0, bool depthTest = true)
        {
            
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a 3D circle on a plane described by the normal vector provided
        public static void DrawCircle(UnityEngine.Vector3 position, UnityEngine.Vector3 up, UnityEngine.Color color, float radius = 1.0f, float duration = 0, bool depthTest = true)
        {
            // Same construction as RecordCircle, but drawn with UnityEngine.Debug and gated only
            // by m_drawEnabled.
            if (!m_drawEnabled) return;
            UnityEngine.Vector3 _up = up.normalized*radius;
            UnityEngine.Vector3 _forward = UnityEngine.Vector3.Slerp(_up, -_up, 0.5f);
            UnityEngine.Vector3 _right = UnityEngine.Vector3.Cross(_up, _forward).normalized*radius;

            UnityEngine.Matrix4x4 matrix = new UnityEngine.Matrix4x4();

            matrix.SetColumn(0, _right);
            matrix.SetColumn(1, _up);
            matrix.SetColumn(2, _forward);

            UnityEngine.Vector3 lineEnd = position + matrix.MultiplyPoint3x4(new UnityEngine.Vector3(UnityEngine.Mathf.Cos(0), 0, UnityEngine.Mathf.Sin(0)));
            UnityEngine.Vector3 nextPoint = UnityEngine.Vector3.zero;

            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;

            // As in RecordCircle: ten-degree steps, a first segment of zero length, and a final
            // point that closes the loop.
            for (var i = 0; i <= 36; i++){

                nextPoint.x = UnityEngine.Mathf.Cos ( (((float)i) * (360 / 36) ) * UnityEngine.Mathf.Deg2Rad);
                nextPoint.z = UnityEngine.Mathf.Sin ( (((float)i) * (360 / 36) ) * UnityEngine.Mathf.Deg2Rad);
                nextPoint.y = 0;

                nextPoint = position + matrix.MultiplyPoint3x4(nextPoint);

                UnityEngine.Debug.DrawLine(lineEnd, nextPoint, color, duration,depthTest);
                lineEnd = nextPoint;
            }
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawCircle(UnityEngine.Vector3 position, UnityEngine.Color color, float radius = 1.0f, float duration = 0, bool depthTest = true)
        {
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawCircle(UnityEngine.Vector3 position, UnityEngine.Vector3 up, float radius = 1.0f, float duration = 0, bool depthTest = true)
        {
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawCircle(UnityEngine.Vector3 position, float radius = 1.0f, float duration = 0, bool depthTest = true)
        {
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a 3D arc on a plane described by the normal vector provided
        public static void DrawArc(UnityEngine.Vector3 circleCentre, UnityEngine.Vector3 arcCentre, UnityEngine.Vector3 up, float angle, UnityEngine.Color color, float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            // The offset from circleCentre to arcCentre sets both the radius and the direction of
            // the arc's midpoint.
            UnityEngine.Vector3 center = (arcCentre-circleCentre);
            float radius = center.magnitude;

            UnityEngine.Vector3 _forward = center.normalized;
            // Builds an orthogonal basis around that direction: _right is perpendicular to up and
            // to _forward, and _up completes the set. The arc then lies in the plane spanned by
            // _right and _forward.
            UnityEngine.Vector3 _right = UnityEngine.Vector3.Normalize(UnityEngine.Vector3.Cross(up,_forward));
            UnityEngine.Vector3 _up = UnityEngine.Vector3.Cross(_forward,_right);
            _up *= radius; _right *= radius; _forward *= radius;

            UnityEngine.Matrix4x4 matrix = new UnityEngine.Matrix4x4();

            matrix.SetColumn(0, _right);
            matrix.SetColumn(1, _up);
            matrix.SetColumn(2, _forward);

            // The arc runs from -angle/2 to +angle/2 degrees. Points use (sin a, 0, cos a), so a =
            // 0 maps onto _forward and the arc is centred on arcCentre.
            float startAngle = (-angle*0.5f)*UnityEngine.Mathf.Deg2Rad;

            UnityEngine.Vector3 lineEnd = circleCentre + matrix.MultiplyPoint3x4(new UnityEngine.Vector3(UnityEngine.Mathf.Sin(startAngle), 0, UnityEngine.Mathf.Cos(startAngle)));
            UnityEngine.Vector3 nextPoint = UnityEngine.Vector3.zero;

            color = (color == default(UnityEngine.Color))? UnityEngine.Color.white : color;

            // About one segment per 10 degrees, with at least one. An angle of 90 gives 9 steps of
            // 10 degrees, 95 gives 9 steps of about 10.6, and 5 gives 1 step. The i = 0 pass is a
            // segment of zero length.
            int numSteps = UnityEngine.Mathf.Max(1, (int)(angle/10.0f));
            for (var i = 0; i <= numSteps; i++){
                float currAngle = startAngle + (angle*UnityEngine.Mathf.Deg2Rad * i/numSteps);
                nextPoint.x = UnityEngine.Mathf.Sin (currAngle);
                nextPoint.z = UnityEngine.Mathf.Cos (currAngle);
                nextPoint.y = 0;

                nextPoint = circleCentre + matrix.MultiplyPoint3x4(nextPoint);

                UnityEngine.Debug.DrawLine(lineEnd, nextPoint, color, duration,depthTest);
                lineEnd = nextPoint;
            }
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawArc(UnityEngine.Vector3 circleCentre, UnityEngine.Vector3 arcCentre, UnityEngine.Vector3 up, float angle, float duration = 0, bool depthTest = true)
        {
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //Plot a 3D wire sphere with center position and radiuus r. Color is optional
        public static void DrawWireSphere(UnityEngine.Vector3 position, UnityEngine.Color color, float radius = 1.0f, float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            float theta =  0.0f;
            float phi =  10.0f;
            // Three great circles of the given radius around position, one per axis plane. x0/x1
            // keep x fixed (y-z plane), y0/y1 keep y fixed (x-z plane) and z0/z1 keep z fixed (x-y
            // plane). The colour is used as given.
            UnityEngine.Vector3 x0 = new UnityEngine.Vector3(position.x, position.y + radius * UnityEngine.Mathf.Sin(theta), position.z + radius * UnityEngine.Mathf.Cos(theta) );
            UnityEngine.Vector3 y0 = new UnityEngine.Vector3(position.x + radius * UnityEngine.Mathf.Cos(theta), position.y, position.z + radius * UnityEngine.Mathf.Sin(theta) );
            UnityEngine.Vector3 z0 = new UnityEngine.Vector3(position.x + radius * UnityEngine.Mathf.Cos(theta), position.y + radius * UnityEngine.Mathf.Sin(theta), position.z );
            UnityEngine.Vector3 x1,y1,z1;

            // 36 steps of phi, 10 degrees each. i = 36 lands on 360 degrees, which matches the
            // start points at theta 0, so each circle closes.
            for(int i=1;i < 37; i++) 
            {
                x1 = new UnityEngine.Vector3(position.x, position.y + radius * UnityEngine.Mathf.Sin(phi * i * UnityEngine.Mathf.Deg2Rad), position.z + (radius * UnityEngine.Mathf.Cos(phi * i * UnityEngine.Mathf.Deg2Rad)) );
                y1 = new UnityEngine.Vector3((position.x+radius * UnityEngine.Mathf.Cos(phi * i * UnityEngine.Mathf.Deg2Rad) ), position.y , position.z + (radius * UnityEngine.Mathf.Sin(phi * i * UnityEngine.Mathf.Deg2Rad)) );
                z1 =  new UnityEngine.Vector3(position.x + radius * UnityEngine.Mathf.Cos(phi * i * UnityEngine.Mathf.Deg2Rad), position.y + radius * UnityEngine.Mathf.Sin(phi * i * UnityEngine.Mathf.Deg2Rad), position.z); 
                UnityEngine.Debug.DrawLine(x0, x1, color, duration,depthTest);
                UnityEngine.Debug.DrawLine(y0, y1, color, duration,depthTest);
                UnityEngine.Debug.DrawLine(z0, z1, color, duration,depthTest);
                x0 = x1;
                y0 = y1;
                z0 = z1;
            }
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawWireSphere(UnityEngine.Vector3 position, float radius = 1.0f, float duration = 0, bool depthTest = true)
        {
        }
        
        [Conditional("ENABLE_DEBUG_DRAW")]
        //plot a cylinder in 3D space
        public static void DrawCylinder(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float radius = 1, float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            // Builds the same pair of perpendicular vectors as DrawCircle, each of length radius.
            UnityEngine.Vector3 up = (end - start).normalized * radius;
            UnityEngine.Vector3 forward = UnityEngine.Vector3.Slerp(up, -up, 0.5f);
            UnityEngine.Vector3 right = UnityEngine.Vector3.Cross(up, forward).normalized * radius;
            // Four side lines offset by plus and minus right and forward, then a cross of two
            // diameters at each end: eight lines in all and no rings.
            UnityEngine.Debug.DrawLine(start + right, end + right, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(start - right, end - right, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(start + forward, end + forward, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(start - forward, end - forward, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(start - right, start + right, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(start - forward, start + forward, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(end - right, end + right, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(end - forward, end + forward, color, duration, depthTest);
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawCylinder(UnityEngine.Vector3 start, UnityEngine.Vector3 end, float radius = 1, float duration = 0, bool depthTest = true)
        {
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //plot a cone, given a point, direction and angle.
        public static void DrawCone(UnityEngine.Vector3 position, UnityEngine.Vector3 direction, UnityEngine.Color color, float angle = 45, float duration = 0, bool depthTest = true)
        {
            if (!m_drawEnabled) return;
            // direction gives both the axis and the cone's length. It is used unnormalised as
            // forward, and up is a perpendicular of the same length.
            float length = direction.magnitude;
            UnityEngine.Vector3 forward = direction;
            UnityEngine.Vector3 up = UnityEngine.Vector3.Slerp(forward, -forward, 0.5f);
            UnityEngine.Vector3 right = UnityEngine.Vector3.Cross(forward, up).normalized*length;
            direction = direction.normalized;
            // Because forward and up are at right angles, slerping by angle/90 tilts the ray by
            // angle degrees away from the axis. A value of 45 gives the halfway vector.
            UnityEngine.Vector3 slerpedVector = UnityEngine.Vector3.Slerp(forward, up, angle/90.0f);
            float distance;
            // A plane through position + forward, facing back along the axis, caps the cone.
            // Raycasting the tilted ray against it gives the distance to that cap, so each edge
            // ends on the cap plane. With length L at 45 degrees, the distance is about 1.414 L.
            UnityEngine.Plane distancePlane = new UnityEngine.Plane(-direction, position + forward);
            UnityEngine.Ray ray = new UnityEngine.Ray(position, slerpedVector);
            distancePlane.Raycast(ray, out distance);
            UnityEngine.Debug.DrawRay(position, slerpedVector.normalized * distance, color);
            // The other three edges tilt toward -up, right and -right, giving four rays spaced 90
            // degrees apart around the axis.
            UnityEngine.Debug.DrawRay(position, UnityEngine.Vector3.Slerp(forward, -up, angle/90.0f).normalized*distance, color, duration,depthTest);
            UnityEngine.Debug.DrawRay(position, UnityEngine.Vector3.Slerp(forward, right, angle/90.0f).normalized*distance, color, duration,depthTest);
            UnityEngine.Debug.DrawRay(position, UnityEngine.Vector3.Slerp(forward, -right, angle/90.0f).normalized*distance, color, duration,depthTest);
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawCone(UnityEngine.Vector3 position, UnityEngine.Vector3 direction, float angle = 45, float duration = 0, bool depthTest = true)
        {
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawCone(UnityEngine.Vector3 position, UnityEngine.Color color, float angle = 45, float duration = 0, bool depthTest = true)
        {
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawCone(UnityEngine.Vector3 position, float angle = 45, float duration = 0, bool depthTest = true)
        {
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //plot an arrow, given a point, direction and angle.
        public static void DrawArrow(UnityEngine.Vector3 position, UnityEngine.Vector3 direction, UnityEngine.Color color, float duration = 0, bool depthTest = true)
        {
            // Draws only the shaft, as one ray of the given direction and length, and does not
            // check m_drawEnabled.
            UnityEngine.Debug.DrawRay(position, direction, color, duration, depthTest);
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawArrow(UnityEngine.Vector3 position, UnityEngine.Vector3 direction, float duration = 0, bool depthTest = true)
        {
        }

        [Conditional("ENABLE_DEBUG_DRAW")]
        //plot an capsule, given a start point, end point and radius.
        public static void DrawCapsule(UnityEngine.Vector3 start, UnityEngine.Vector3 end, UnityEngine.Color color, float radius = 1, float duration = 0, bool depthTest = true)
        {
            // Builds the axis vector and two perpendicular vectors, all of length radius; these
            // serve as cap directions. This method does not check m_drawEnabled.
            UnityEngine.Vector3 up = (end - start).normalized * radius;
            UnityEngine.Vector3 forward = UnityEngine.Vector3.Slerp(up, -up, 0.5f);
            UnityEngine.Vector3 right = UnityEngine.Vector3.Cross(up, forward).normalized * radius;

            float height = (start-end).magnitude;
            // The straight section is shrunk by radius at each end so the rounded caps finish at
            // the original points. For example, start (0,0,0), end (0,4,0) and radius 1 give
            // height 4, sideHeight 1 and a straight section from y 1 to y 3. When height is at
            // most twice the radius, sideHeight is 0 and both ends collapse to the middle.
            float sideHeight = UnityEngine.Mathf.Max(0, (height * 0.5f) - radius);
            UnityEngine.Vector3 middle = (end+start)*0.5f;
            start = middle + (start - middle).normalized*sideHeight;
            end = middle + (end - middle).normalized*sideHeight;

            // Four side lines join the shrunk ends at plus and minus right and forward.
            UnityEngine.Debug.DrawLine(start + right, end + right, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(start - right, end - right, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(start + forward, end + forward, color, duration, depthTest);
            UnityEngine.Debug.DrawLine(start - forward, end - forward, color, duration, depthTest);


            // Each cap is four quarter arcs running from right, -right, forward and -forward to
            // the axis tip: -up at start and +up at end. Each arc is split into 25 segments
            // between the slerp fractions (i-1)/25 and i/25, so together with the side lines the
            // capsule uses 204 lines.
            for (int i = 1; i < 26; ++i)
            {
                //Start endcap
                UnityEngine.Debug.DrawLine(UnityEngine.Vector3.Slerp(right, -up, i / 25.0f) + start, UnityEngine.Vector3.Slerp(right, -up, (i - 1) / 25.0f) + start, color, duration, depthTest);
                UnityEngine.Debug.DrawLine(UnityEngine.Vector3.Slerp(-right, -up, i / 25.0f) + start, UnityEngine.Vector3.Slerp(-right, -up, (i - 1) / 25.0f) + start, color, duration, depthTest);
                UnityEngine.Debug.DrawLine(UnityEngine.Vector3.Slerp(forward, -up, i / 25.0f) + start, UnityEngine.Vector3.Slerp(forward, -up, (i - 1) / 25.0f) + start, color, duration, depthTest);
                UnityEngine.Debug.DrawLine(UnityEngine.Vector3.Slerp(-forward, -up, i / 25.0f) + start, UnityEngine.Vector3.Slerp(-forward, -up, (i - 1) / 25.0f) + start, color, duration, depthTest);

                //End endcap
                UnityEngine.Debug.DrawLine(UnityEngine.Vector3.Slerp(right, up, i / 25.0f) + end, UnityEngine.Vector3.Slerp(right, up, (i - 1) / 25.0f) + end, color, duration, depthTest);
                UnityEngine.Debug.DrawLine(UnityEngine.Vector3.Slerp(-right, up, i / 25.0f) + end, UnityEngine.Vector3.Slerp(-right, up, (i - 1) / 25.0f) + end, color, duration, depthTest);
                UnityEngine.Debug.DrawLine(UnityEngine.Vector3.Slerp(forward, up, i / 25.0f) + end, UnityEngine.Vector3.Slerp(forward, up, (i - 1) / 25.0f) + end, color, duration, depthTest);
                UnityEngine.Debug.DrawLine(UnityEngine.Vector3.Slerp(-forward, up, i / 25.0f) + end, UnityEngine.Vector3.Slerp(-forward, up, (i - 1) / 25.0f) + end, color, duration, depthTest);
            }
        }
        [Conditional("ENABLE_DEBUG_DRAW")]
        public static void DrawCapsule(UnityEngine.Vector3 start, UnityEngine.Vector3 end, float radius = 1, float duration = 0, bool depthTest = true)
        {
        }
    }
}
