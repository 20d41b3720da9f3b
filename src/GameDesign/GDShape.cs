/*
 * Describes a test volume (sphere, cone, sphere section, round beam or square beam) by a position,
 * a unit direction and size values, and answers whether a world point lies inside it. The factory
 * methods set only the fields each type uses. ContainsPoint dispatches on the type to one private
 * test, and BroadlyContainsPoint is a cheaper check on distance alone. Draw dispatches the same
 * way to the drawing routines. Several properties share one field, so a field's meaning depends on
 * the type.
 */
using UnityEngine;
using System;

namespace GameDesign
{
   [Serializable]
   public struct GDShape
   {
      /// <summary>
      /// Position and direction have no SerializeField, so Unity does not save them; they are
      /// runtime values set through the properties or factories and default to zero.
      /// </summary>
      private Vector3 m_position;
      private Vector3 m_direction;
      [SerializeField] private GDShapeType m_type;
      /// <summary>
      /// Holds the sphere and cone range and, through the Length property, the beam length as well.
      /// </summary>
      [SerializeField] private float m_radius;
      [SerializeField] private float m_verticalAngle;
      /// <summary>
      /// Shared with the Angle property: cones use it as their full opening angle, and sphere
      /// sections use it as the horizontal angle.
      /// </summary>
      [SerializeField] private float m_horizontalAngle;
      [SerializeField] private float m_width;
      [SerializeField] private float m_height;
      /// <summary>
      /// How far the apex of a cone or sphere section is pushed back behind Position; see TestCone.
      /// </summary>
      [SerializeField] private float m_tipClipping;
      

      // Public properties ---------------------------------------------------------------------
      public Vector3 Position
      {
         get { return m_position; }
         set { m_position = value; }
      } // Position

      public Vector3 Direction
      {
         get { return m_direction; }
         // Normalized on assignment, so the dot-product tests can treat the direction as a unit
         // vector; assigning a zero vector stores zero.
         set { m_direction = value.normalized; }
      } // Direction

      public GDShapeType Type
      {
         get {return m_type; }
         set {m_type = value;}
      } // Type

      public float Radius
      {
         get {return m_radius;}
         set {m_radius = value;}
      } // Radius

      public float Length
      {
         // Reads and writes the same field as Radius, so setting one changes the other.
         get {return m_radius;}
         set { m_radius = value; }
      } // Length

      public float VerticalAngle
      {
         get { return m_verticalAngle; }
         set { m_verticalAngle = value; }
      } // VerticalAngle

      public float HorizontalAngle
      {
         get { return m_horizontalAngle; }
         set { m_horizontalAngle = value; }
      } // HorizontalAngle

      public float Angle
      {
         // Same field as HorizontalAngle.
         get {return m_horizontalAngle; }
         set { m_horizontalAngle = value; }
      } // Angle

      public float Width
      {
         get { return m_width; }
         set { m_width = value; }
      } // Width

      public float Height
      {
         get { return m_height; }
         set { m_height = value; }
      } // Height

      public float TipClipping
      {
         get { return m_tipClipping; }
         set { m_tipClipping = value; }
      } // TipClipping


      // Public methods ---------------------------------------------------------------------
      public static GDShape CreateSphere(Vector3 position, float radius)
      {
         // Leaves Direction at zero, which the sphere test never reads.
         return new GDShape()
         {
            Type = GDShapeType.Sphere,
            Position = position,
            Radius = radius,
         };
      } // CreateSphere

      /// <summary>
      /// The cone's range is stored in m_radius and its angle in m_horizontalAngle; VerticalAngle
      /// stays zero.
      /// </summary>
      public static GDShape CreateCone(Vector3 position, Vector3 direction, float range, float angle, float tipClipping)
      {
         return new GDShape()
         {
            Type = GDShapeType.Cone,
            Position = position,
            Direction = direction,
            Radius = range,
            Angle = angle,
            TipClipping = tipClipping,
         };
      } // CreateCone

      public static GDShape CreateSphereSection(Vector3 position, Vector3 direction, float range, float horizontalAngle, float verticalAngle, float tipClipping)
      {
         return new GDShape()
         {
            Type = GDShapeType.SphereSection,
            Position = position,
            Direction = direction,
            Radius = range,
            HorizontalAngle = horizontalAngle,
            VerticalAngle = verticalAngle,
            TipClipping = tipClipping,
         };
      } // CreateSphereSection

      /// <summary>
      /// The beam length goes into m_radius through Length, and Width is the full diameter; Height
      /// stays zero.
      /// </summary>
      public static GDShape CreateBeam(Vector3 position, Vector3 direction, float length, float width)
      {
         return new GDShape()
         {
            Type = GDShapeType.Beam,
            Position = position,
            Direction = direction,
            Length =  length,
            Width = width,
         };
      } // CreateBeam

      /// <summary>
      /// Width and Height are full extents; the test compares offsets against half of each.
      /// </summary>
      public static GDShape CreateSquareBeam(Vector3 position, Vector3 direction, float length, float width, float height)
      {
         return new GDShape()
         {
            Type = GDShapeType.SquareBeam,
            Position = position,
            Direction = direction,
            Length = length,
            Width = width,
            Height = height,
         };
      } // CreateSquareBeam
      
      public bool BroadlyContainsPoint(Vector3 point)
      {
         // Compares squared distances to avoid a square root. The factor 1.44 is 1.2 squared, so
         // points within 1.2 times the radius pass: radius 10 accepts points up to 12 away. Type,
         // direction and tip clipping are ignored.
         return (point - m_position).sqrMagnitude <= (m_radius * m_radius * 1.44);
      } // BroadlyContainsPoint


      public bool ContainsPoint(Vector3 point)
      {
         // Any type without a case here contains no points.
         switch (m_type)
         {
            case GDShapeType.Sphere:
               return TestSphere(point);
            case GDShapeType.Cone:
               return TestCone(point);
            case GDShapeType.SphereSection:
               return TestSphereSection(point);
            case GDShapeType.Beam:
               return TestBeam(point);
            case GDShapeType.SquareBeam:
               return TestSquareBeam(point);
            default:
               return false;
         }
      } // ContainsPoint

      public void Draw()
      {
         // Types without a case draw nothing.
         switch(m_type)
         {
            case GDShapeType.Sphere: DrawSphere(); break;
            case GDShapeType.Cone: DrawCone(); break;
            case GDShapeType.SphereSection: DrawSphereSection(); break;
            case GDShapeType.Beam: DrawBeam(); break;
            case GDShapeType.SquareBeam: DrawSquareBeam(); break;
         }
      } // Draw


      // Private methods ---------------------------------------------------------------------
      private bool TestSphere(Vector3 point)
      {
         // Squared distances are compared, so a point exactly on the surface counts as inside.
         return (point - m_position).sqrMagnitude <= (m_radius * m_radius);
      } // TestSphere


      private bool TestCone(Vector3 point)
      {
         Vector3 origin = m_position;
         float distance = m_radius;
         // Tip clipping applies only when it is positive and the angle is under 180 degrees. The
         // apex moves back along the direction by the clipping amount and the range grows by the
         // same amount, so the far end stays put. For example, range 10, angle 90 and clipping 2
         // put the apex 2 behind Position with a range of 12.
         if(m_tipClipping > 0 && m_horizontalAngle < 180)
         {
            // Points behind the plane through Position are rejected first, so the widened part of
            // the cone behind Position never counts.
            if (Vector3.Dot(m_direction, point - m_position) < 0)
               return false;

            origin = origin - m_tipClipping * m_direction;
            distance += m_tipClipping;
         }

         if((point - origin).sqrMagnitude <= distance*distance)
         {
            Vector3 delta = Vector3.Normalize(point - origin);
            // Compares the cosine of the point's angle to the axis with the cosine of half the
            // opening angle. In the example above, a point 5 ahead of Position is 7 from the
            // shifted apex and lies on the axis, so its dot of 1 beats cos 45° ≈ 0.707 and the
            // point is inside.
            return Vector3.Dot(delta, m_direction) >= Mathf.Cos(m_horizontalAngle / 2 * Mathf.Deg2Rad);
         }

         return false;
      } // TestCone


      private bool TestSphereSection(Vector3 point)
      {
         Vector3 origin = m_position;
         float distance = m_radius;
         // Clipping checks the horizontal angle only, so a section whose horizontal angle is 180
         // or more is never clipped, whatever its vertical angle.
         bool hasTipClipping = (m_tipClipping > 0 && m_horizontalAngle < 180);
         if(hasTipClipping)
         {
            if (Vector3.Dot(m_direction, point - m_position) < 0)
               return false;

            origin = origin - m_tipClipping * m_direction;
            distance += m_tipClipping;
         }

         if((point - origin).sqrMagnitude <= distance*distance)        
         {
            Vector3 delta = point - origin;
            // Builds a local frame from world up: horizontalAxis is perpendicular to up and to the
            // direction, and verticalAxis is perpendicular to both.
            Vector3 horizontalAxis = Vector3.Normalize(Vector3.Cross(Vector3.up, m_direction));
            Vector3 verticalAxis = Vector3.Normalize(Vector3.Cross(m_direction, horizontalAxis));
            // Removing the component along verticalAxis leaves the offset in the horizontal plane;
            // its angle to the direction is checked against half the horizontal angle.
            Vector3 horizontalDelta = Vector3.Normalize(delta - verticalAxis * Vector3.Dot(verticalAxis, delta));
            if (Vector3.Dot(horizontalDelta, m_direction) >= Mathf.Cos(m_horizontalAngle / 2 * Mathf.Deg2Rad))
            {
               // Removing the horizontalAxis component then leaves the offset in the vertical
               // plane, which is checked against half the vertical angle; both checks must pass.
               horizontalDelta = Vector3.Normalize(delta - horizontalAxis * Vector3.Dot(horizontalAxis, delta));
               return Vector3.Dot(horizontalDelta, m_direction) >= Mathf.Cos(m_verticalAngle / 2 * Mathf.Deg2Rad);
            }
            return false;
         }

         return false;
      } // TestSphereSection


      private bool TestBeam(Vector3 point)
      {
         // Projects the offset onto the unit direction to find how far along the beam axis the
         // point lies; only 0 to Length counts.
         float dot = Vector3.Dot(point - m_position, m_direction);
         if (dot >= 0 && dot <= m_radius)
         {
            Vector3 delta = point - m_position;
            // Compares the squared distance from the axis with (width/2)², so width is the
            // diameter: width 2 accepts a point 0.8 off the axis because 0.64 ≤ 1.
            return (delta - ( m_direction * Vector3.Dot(m_direction, delta))).sqrMagnitude <= (m_width * m_width / 4);
         }
         return false;
      } // TestBeam


      private bool TestSquareBeam(Vector3 point)
      {
         float dot = Vector3.Dot(point - m_position, m_direction);
         if (dot >= 0 && dot <= m_radius)
         {
            Vector3 delta = point - m_position;
            // Same local frame as in the sphere section test, built from world up.
            Vector3 hAxis = Vector3.Normalize(Vector3.Cross(Vector3.up, m_direction));
            Vector3 vAxis = Vector3.Normalize(Vector3.Cross(m_direction, hAxis));

            // hDistance is the offset along vAxis and is limited by half the height; vDistance is
            // the offset along hAxis and is limited by half the width.
            float hDistance = Vector3.Dot(delta, vAxis);
            float vDistance = Vector3.Dot(delta, hAxis);

            return Mathf.Abs(hDistance) <= m_height / 2 && Mathf.Abs(vDistance) <= m_width / 2;
         }
         return false;
      } // TestSquareBeam


      private void DrawSphere()
      {
      } // DrawSphere


      /// <summary>
      /// The Conditional attribute removes calls to DrawCone when ENABLE_DEBUG_DRAW is not defined,
      /// so in such builds Draw does nothing for cones.
      /// </summary>
      [System.Diagnostics.Conditional("ENABLE_DEBUG_DRAW")]
      private void DrawCone()
      {
         Quaternion rotation = Quaternion.LookRotation(m_direction);
         Vector3 verticalAxis = rotation * Vector3.up;
         Vector3 horizontalAxis = rotation * Vector3.right;
         Vector3 origin = m_position;
         float distance = m_radius;
         float slant = 0;
         float cosAngle = Mathf.Cos(m_horizontalAngle/2 * Mathf.Deg2Rad);
         float sinAngle = Mathf.Sin(m_horizontalAngle / 2 * Mathf.Deg2Rad);

         if (m_tipClipping > 0 && m_horizontalAngle < 180)
         {
            origin -= m_tipClipping * m_direction;
            slant = m_tipClipping / cosAngle;
            distance += m_tipClipping;
         }

         Vector3 lastPoint = origin + m_direction * distance;
         Vector3[] cardinals = new Vector3[]
         {
            rotation * Quaternion.Euler(new Vector3(m_horizontalAngle / 2, 0, 0)) * Vector3.forward,
            rotation * Quaternion.Euler(new Vector3(-m_horizontalAngle / 2, 0, 0)) * Vector3.forward,
            rotation * Quaternion.Euler(new Vector3(0, m_horizontalAngle / 2, 0)) * Vector3.forward,
            rotation * Quaternion.Euler(new Vector3(0, -m_horizontalAngle / 2, 0)) * Vector3.forward
         };
      } // DrawCone


      private void DrawSphereSection()
      {

         Quaternion rotation = Quaternion.LookRotation(m_direction);
         Vector3 verticalAxis = rotation * Vector3.up;
         Vector3 horizontalAxis = rotation * Vector3.right;
         Vector3 origin = m_position;
         float distance = m_radius;
         float slant = 0;
         float slantA = 0;
         float slantB = 0;
         float sinAngleH = Mathf.Sin(m_horizontalAngle / 2 * Mathf.Deg2Rad);
         float cosAngleH = Mathf.Cos(m_horizontalAngle / 2 * Mathf.Deg2Rad);
         float sinAngleV = Mathf.Sin(m_verticalAngle / 2 * Mathf.Deg2Rad);
         float cosAngleV = Mathf.Cos(m_verticalAngle / 2 * Mathf.Deg2Rad);

         if (m_tipClipping > 0 && m_horizontalAngle < 180)
         {
            origin -= m_tipClipping * m_direction;
            distance += m_tipClipping;
            slant = m_tipClipping / (cosAngleH * cosAngleV);
            slantA = m_tipClipping / cosAngleH;
            slantB = m_tipClipping / cosAngleV;
         }

         Vector3 lastPoint = origin + m_direction * distance;
         Vector3[] cardinals = new Vector3[]
         {
            rotation * Quaternion.Euler(new Vector3(m_verticalAngle / 2, 0, 0)) * Vector3.forward,
            rotation * Quaternion.Euler(new Vector3(-m_verticalAngle / 2, 0, 0)) * Vector3.forward,
            rotation * Quaternion.Euler(new Vector3(0, m_horizontalAngle / 2, 0)) * Vector3.forward,
            rotation * Quaternion.Euler(new Vector3(0, -m_horizontalAngle / 2, 0)) * Vector3.forward
         };

         for (int ii = 0; ii < cardinals.Length; ++ii)
         {
            float tipClipping = ii < 2 ? slantB : slantA;
         }


         Vector3 h0 = new Vector3(cosAngleH, 0, -sinAngleH);
         Vector3 h1 = new Vector3(cosAngleH, 0, sinAngleH);
         Vector3 v0 = new Vector3(0, cosAngleV, -sinAngleV);
         Vector3 v1 = new Vector3(0, cosAngleV, sinAngleV);

         Vector3[] normals = new Vector3[]
         {
            Vector3.Normalize(Vector3.Cross(h0, v0)),
            Vector3.Normalize(Vector3.Cross(h0, v1)),
            Vector3.Normalize(Vector3.Cross(h1, v1)),
            Vector3.Normalize(Vector3.Cross(h1, v0)),
         };

         Vector3 end = new Vector3(0, sinAngleV, cosAngleV);
         Vector3 end2 = new Vector3(sinAngleH, 0, cosAngleH);
         float angle = 360f / Mathf.PI * Mathf.Acos(Vector3.Dot(end, normals[0]));
         float angle2 = 360f / Mathf.PI * Mathf.Acos(Vector3.Dot(end2, normals[0]));

         for (int ii = 0; ii < normals.Length; ++ii)
         {
            Vector3 delta = normals[ii].x * horizontalAxis + normals[ii].y * verticalAxis + normals[ii].z * m_direction;
            cardinals[ii] = origin + (delta) * slant;
         }
      } // DrawSphereSection


      private void DrawBeam()
      {
      } // DrawBeam

      private void DrawSquareBeam()
      {
      } // DrawSquareBeam
   } // GDShape
} // GameDesign
