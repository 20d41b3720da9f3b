using System;
using UnityEngine;

namespace Engine
{
    public class TrackSpaceUtils
    {
        /// <summary>
        /// Intersects the two infinite lines through a1-a2 and b1-b2 in the XZ plane. Y is only the
        /// average of the four inputs.
        /// </summary>
        public static Vector3 Intersect2DLines(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out bool exists)
        {
            float B_x = a1.x;
            float B_x1 = a2.x;
            float C_x = b1.x;
            float C_x1 = b2.x;
            float B_y = a1.z;
            float B_y1 = a2.z;
            float C_y = b1.z;
            float C_y1 = b2.z;
            float den = (B_x - B_x1) * (C_y - C_y1) - (B_y - B_y1) * (C_x - C_x1);
            // A denominator of zero means the lines are parallel or a segment has zero length. No
            // point is returned in that case.
            if (den != 0.0f)
            {
                float invDen = 1.0f / den;
                float den1 = ((B_x * B_y1 - B_y * B_x1) * (C_x - C_x1) - (B_x - B_x1) * (C_x * C_y1 - C_y * C_x1)) * invDen, den2 = ((B_x * B_y1 - B_y * B_x1) * (C_y - C_y1) - (B_y - B_y1) * (C_x * C_y1 - C_y * C_x1)) * invDen;

                exists = true;
                return new Vector3(den1, (a1.y + a2.y + b1.y + b2.y) * 0.25f, den2);
            }

            exists = false;
            return Vector3.zero;
        }

        /// <summary>
        /// Shortest distance from a point to the segment s1-s2. Beyond either end, the distance to
        /// the nearer endpoint is used.
        /// </summary>
        public static float DistanceToSegment(Vector3 pointToTest, Vector3 s1, Vector3 s2)
        {
            Vector3 segment = s2 - s1;
            Vector3 toPoint = pointToTest - s1;
            float segmentLength = segment.magnitude;
            // Projection of toPoint onto the segment's direction. A zero-length segment divides by
            // zero here.
            float dot = Vector3.Dot(segment, toPoint) / segmentLength;
            if (dot <= 0)
            {
                return toPoint.magnitude;
            }
            if (dot >= segmentLength)
            {
                return (pointToTest - s2).magnitude;
            }
            Vector3 planeNormal = Vector3.Cross(segment, toPoint);
            // The point lies on the segment line, and the cross product would give a zero vector
            // that cannot be normalised.
            if (planeNormal == Vector3.zero) return 0.0f;
            Vector3 orthogonalVector = Vector3.Normalize(Vector3.Cross(planeNormal, segment));
            
            return Mathf.Abs(Vector3.Dot(orthogonalVector, toPoint));
        }

        /// <summary>
        /// Returns how far the point lies from edge a (0) to edge b (1) across the area between the
        /// two edges. Straight areas are interpolated by distance, curved ones by angle around
        /// centre.
        /// </summary>
        public static float GetTween(Vector3 pointToTest, Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, Vector3 centre, out bool isTweenValid, out float distanceToMidline)
        {
            isTweenValid = false;
            distanceToMidline = 0.0f;

            // Find the midlines
            Vector3 a = (a1 + a2) / 2;
            Vector3 b = (b1 + b2) / 2;

            // Strip off the height
            float height = pointToTest.y;
            a1.y = 0;
            a2.y = 0;
            b1.y = 0;
            b2.y = 0;
            pointToTest.y = 0;
            centre.y = 0;

            // Find the normals for the two areas
            Vector3 aDiff = a1 - a2;
            Vector3 aDir = aDiff.normalized;
            Vector3 aNormal = new Vector3(-aDir.z, 0.0f, aDir.x);
            Vector3 bDiff = b1 - b2;
            Vector3 bDir = bDiff.normalized;
            Vector3 bNormal = new Vector3(-bDir.z, 0.0f, bDir.x);

            // Flip normals so they face inward
            if (Vector3.Dot(b2 - a1, aNormal) < 0)
            {
                aNormal = -aNormal;
                bNormal = -bNormal;
            }

            // Get distance from the two sides
            float aDist = Vector3.Dot(pointToTest - a1, aNormal);
            float bDist = Vector3.Dot(pointToTest - b1, -bNormal);

            // If outside one of the two sides, return the tween of the nearest end
            if (aDist * bDist < 0.0f)
            {
                return aDist < 0.0f ? 0.0f : 1.0f;
            }

            // If outside the extents of the area, or within the transition area, return zero
            if (aDist < 0.0f)
            {
                return 0;
            }

            isTweenValid = true;

            // If the area isn't curved, return a linear section. Midline is a straigt line in the middle.
            if (Math.Abs(Vector3.Dot(aDir, bNormal)) < 0.173648f)   // ~10 degrees
            {
                Vector3 pointToTestWithHeight = pointToTest + Vector3.up * height;
                distanceToMidline = DistanceToSegment(pointToTestWithHeight, a, b);

                return aDist / (aDist + bDist);
            }

            // Else use a tween based on angles.
            float aDotB = Mathf.Clamp(Vector3.Dot(aDir, bDir), -1.0f, 1.0f);
            float midlineAngle = Mathf.Acos(aDotB);

            // Work out orientation of angles
            if (Vector3.Dot(aDir, a1 - centre) < 0)
            {
                aDir = -aDir;
            }

            // Get angle from the centre point
            Vector3 testDir = Vector3.Normalize(pointToTest - centre);
            float aDotTest = Mathf.Clamp(Vector3.Dot(aDir, testDir), -1.0f, 1.0f);
            float angle = Mathf.Acos(aDotTest);

            // Find the tween to point
            float tween = angle / midlineAngle;

            // Get the distance to the midline
            Vector3 pointToTestWithHeight2 = pointToTest + Vector3.up * height;
            Vector3 centreWithHeight = centre + Vector3.up * ((a.y + b.y) / 2);
            Vector3 midlinePoint = centreWithHeight + Vector3.Slerp(a - centreWithHeight, b - centreWithHeight, tween);
            distanceToMidline = Vector3.Magnitude(midlinePoint - pointToTestWithHeight2);

            return tween;
        }

        public static void DrawRectangleWithTangents(Vector3 p1, Vector3 p2, Vector3 t1, Vector3 t2)
        {
        }
    }
}
