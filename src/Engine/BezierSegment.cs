using System;
using UnityEngine;

namespace Engine
{
    [Serializable]
    public class BezierSegment : Segment
    {
        [SerializeField] private Vector3 m_start;                                       //!< First point of the Bezier's spline.
        [SerializeField] private Vector3 m_end;                                         //!< Last point of the Bezier's spline.
        [SerializeField] private Vector3 m_startHandle;                                 //!< Control point for calculating the curve.
        [SerializeField] private Vector3 m_endHandle;                                   //!< Control point for calculating the curve.
        [SerializeField] private float m_length;                                        //!< Length of the BezierSpline.
        [SerializeField] private bool m_lengthDirty = true;                             //!< Determines if the length has changed.
        
        /// <summary>
        /// A default-built segment starts with a clean cached length of 0 until a setter marks it
        /// dirty.
        /// </summary>
        public BezierSegment()
        {
            m_lengthDirty = false;
            m_length = 0.0f;
        }

        public BezierSegment(Vector3 start, Vector3 end, Vector3 startHandle,
            Vector3 endHandle)
        {
            m_start = start;
            m_end = end;
            m_startHandle = startHandle;
            m_endHandle = endHandle;
            m_lengthDirty = true;
        }

        public Vector3 Start
        {
            get { return m_start; }
            set
            {
                m_lengthDirty = true;
                m_start = value;
            }
        }

        public Vector3 StartHandle
        {
            get { return m_startHandle; }
            set
            {
                m_lengthDirty = true;
                m_startHandle = value;
            }
        }

        public Vector3 EndHandle
        {
            get { return m_endHandle; }
            set
            {
                m_lengthDirty = true;
                m_endHandle = value;
            }
        }

        public Vector3 End
        {
            get { return m_end; }
            set
            {
                m_lengthDirty = true;
                m_end = value;
            }
        }

        private static readonly float[] s_absiccas = new float[]
        {
            -0.0640568929f, 0.0640568929f, -0.191118867f, 0.191118867f, -0.315042668f, 0.315042668f, -0.433793511f,
            0.433793511f, -0.545421493f, 0.545421493f, -0.6480936419f, 0.6480936419f, -0.7401241921f, 0.7401241921f,
            -0.82000199f, 0.82000199f, -0.886415536f, 0.886415536f, -0.9382745520f, 0.9382745520f, -0.974728565f,
            0.974728565f, -0.9951872199f, 0.9951872199f
        };

        private static readonly float[] s_weights = new float[]
        {
            0.127938195f, 0.127938195f, 0.12583745634f, 0.12583745634f, 0.121670472927f, 0.121670472927f,
            0.1155056681f, 0.1155056681f, 0.1074442701f, 0.1074442701f, 0.09761865210f, 0.09761865210f,
            0.0861901615f, 0.0861901615f, 0.0733464814f, 0.0733464814f, 0.0592985849f, 0.0592985849f, 0.04427743882f,
            0.04427743882f, 0.028531388f, 0.028531388f, 0.0123412298f, 0.0123412298f
        };

        public override Vector3 GetPosition(float p)
        {
            float p2 = p * p;
            float p3 = p2 * p;
            return m_start + 3 * (m_startHandle - m_start) * p +
                   3 * (m_start - 2 * m_startHandle + m_endHandle) * p2 +
                   (-m_start + 3 * (m_startHandle - m_endHandle) + m_end) * p3;
        }

        public Vector3 GetVelocity(float p)
        {
            float p2 = p * p;
            return 3 * (m_startHandle - m_start) + 6
                   * (m_start - 2 * m_startHandle + m_endHandle) * p + 3
                   * (-m_start + 3 * (m_startHandle - m_endHandle) + m_end) * p2;
        }

        public Vector3 GetAcceleration(float p)
        {
            return 6 * (m_start - 2 * m_startHandle + m_endHandle) + 6
                   * (-m_start + 3 * (m_startHandle - m_endHandle) + m_end) * p;
        }

        public override Vector3 GetTangent(float p)
        {
            Vector3 vel = GetVelocity(p);
            // A zero velocity, which can occur where handles coincide with endpoints, normalizes
            // to Vector3.zero.
            return vel.normalized;
        }

        public override Vector3 GetNormal(float p, Vector3 up)
        {
            Vector3 tangent = GetTangent(p);
            // When the tangent is parallel to up, or the velocity is zero, the cross product is
            // zero and so is the returned normal.
            return Vector3.Cross(tangent, up).normalized;
        }

        public override Vector3 GetCurvature(float p)
        {
            Vector3 vel = GetVelocity(p);
            Vector3 acc = GetAcceleration(p);
            // This is |v × a| / |v|³, returned as a vector along the binormal. If the velocity is
            // zero, the division yields infinity or NaN.
            return Vector3.Cross(vel, acc)/Mathf.Sqrt( Mathf.Pow(vel.sqrMagnitude,3));
        }

        public override float SolveClosestProportion(Vector3 point)
        {
            float u;
            // The coarse quadratic search supplies the starting value, and the finite-difference
            // pass then refines it locally.
            u = IterateQuadraticMinimize(ref point);
            u = IterateNewtonsMethod(ref point, ref u);
            
            return u;
        }

        /// <summary>
        ///     Calculates the length of the BezierSpline using the Legendre Gauss
        ///     algorithm.  Each Legendre-Gauss coefficient is set as a static variable.
        /// </summary>
        /// <param name="p0"> The start of the proportion.</param>
        /// <param name="p1"> The end of the proportion.</param>
        /// <returns>The calculated length.</returns>
        public override float CalculateLength(float p0, float p1)
        {
            // Find the smaller and larger of the two points.
            float p0Mag = Mathf.Min(p0, p1);
            // Ordering the bounds means swapped arguments give the same positive length. Equal
            // bounds give 0.
            float p1Mag = Mathf.Max(p0, p1);
            float length = 0;
            // Perform the Legendre Gauss algorithm for each absiccas and weight.
            for (int i = 0; i < BezierSegment.s_absiccas.Length; i++)
            {
                // Determine the value proportionate to the start and end 
                float val = ((p1Mag - p0Mag) *
                             BezierSegment.s_absiccas[i] +
                             p1Mag + p0Mag) * 0.5f;
                float mag = GetVelocity(val).magnitude;
                length += BezierSegment.s_weights[i] * (mag);
            }
            // Because the proportions are from 0-1, the coefficient are
            // multiplied by half.
            return length *= ((p1Mag - p0Mag) * 0.5f);
        }

        /// <summary>
        ///     Calculates the length from 0-1 normally.
        /// </summary>
        public override float CalculateLength()
        {
            // The cached value is only recomputed when a property setter, the four-point
            // constructor or SetCatmullPoints has marked it dirty.
            if (m_lengthDirty)
            {
                m_length = CalculateLength(0.0f, 1.0f);
                m_lengthDirty = false;
            }

            return m_length;
        }

        /// <summary>
        /// Returns the parameter in [0,1] whose arc length from 0 is close to the requested length,
        /// and reports the length actually reached. Any request at or above the full length returns
        /// 1.
        /// </summary>
        public float SolveParameterForLength(float length, out float actualLength)
        {
            float currentMin = 0.0f;
            float currentMax = 1.0f;

            float lengthLeft = 0.0f;
            float lengthRight = CalculateLength();;

            if (length >= lengthRight)
            {
                actualLength = lengthRight;
                return 1.0f;
            }

            float midPoint = (currentMin + currentMax) / 2.0f;

            // Five bisection steps narrow the bracket to 1/32 of the parameter range, each costing
            // one full quadrature.
            for (int i = 0; i < 5; i++)
            {
                float middleLength = CalculateLength(0, midPoint);
                if (length > middleLength)
                {
                    currentMin = midPoint;
                    lengthLeft = middleLength;
                }
                else
                {
                    currentMax = midPoint;
                    lengthRight = middleLength;
                }
                midPoint = ((currentMin + currentMax) / 2.0f);
            }

            // Inside the final bracket, length is treated as linear in the parameter. For example,
            // with a bracket from 0.25 to 0.28125, bracket lengths of 2.0 and 2.4, and a request
            // of 2.1, perc is 0.25 and the result is about 0.2578.
            float perc = (length - lengthLeft) / (lengthRight - lengthLeft);

            midPoint = Mathf.Lerp(currentMin, currentMax, perc);
            // The interpolation only approximates, so the true length at the returned parameter is
            // measured again for the caller.
            actualLength = CalculateLength(0f, midPoint);
            return midPoint;
        }

        public void SetCatmullPoints(Vector3 start, Vector3 end, Vector3 prevPoint, Vector3 nextPoint)
        {
            Vector3 p0 = prevPoint;
            Vector3 p1 = start;
            Vector3 p2 = end;
            Vector3 p3 = nextPoint;

            Vector3 posAt33, posAt66;

            GetCatmullPositions(p0, p1, p2, p3, out posAt33, out posAt66);

            // The fields are written directly here, so m_lengthDirty is set explicitly.
            m_lengthDirty = true;
            m_start = start;
            m_end = end;
            // These handles make the cubic pass through posAt33 at p = 1/3 and posAt66 at p = 2/3,
            // so the segment matches the Catmull-Rom curve at four points rather than only at its
            // ends.
            m_startHandle = (-5.0f*p1 + 18.0f*posAt33 - 9.0f*posAt66 + 2.0f*p2)/6.0f;
            m_endHandle = (2.0f*p1 - 9.0f*posAt33 + 18.0f*posAt66 - 5.0f*p2)/6.0f;
        }

        /// <summary>
        ///     Quadratic minimization that finds the value of u that most closely
        ///     resembles the point.  Based off of Brent's method.
        /// </summary>
        /// <param name="point">The target point to solve</param>
        /// <returns>The closest u value</returns>
        private float IterateQuadraticMinimize(ref Vector3 point)
        {
            // Establish the original estimates.
            // u0 = 0, u1 = 1.
            float[] ests = new float[3];
            float[] dist = new float[3];
            ests[0] = 0.0f;
            ests[2] = 1.0f;

            // u2 = (P2 * (P1 - P0)) / (|P1 - P0| ^ 2)
            Vector3 p0 = this.GetPosition(0.0f);
            Vector3 p1 = this.GetPosition(1.0f);
            Vector3 midSeg = p1 - p0;
            Vector3 toMid = point - p0;
            float dot = Vector3.Dot(midSeg, toMid);
            float mag = midSeg.sqrMagnitude;
            // Theoretically this could exceed floating point limits, so there's a cap applied in case.
            mag = Mathf.Max(mag, .0001f);
            // This projects the point onto the chord from start to end. It gives a first guess
            // that ignores the curve's bulge.
            float interp = dot / mag;

            // These are estimate bounds to ensure this always exists right next to the original curve.
            ests[1] = Mathf.Clamp(interp, .0001f, .9999f);
            // Calculate the distances from the estimates to the point.
            dist[0] = (p0 - point).magnitude;
            dist[2] = (p1 - point).magnitude;
            dist[1] = (GetPosition(ests[1]) - point).magnitude;

            float minDist = float.MaxValue;
            float foundVal = 0.0f;

            // Determines the closest u value from the interpolated length.  
            for (uint i = 0; i < 3; i++)
            {
                if (dist[i] < minDist)
                {
                    minDist = dist[i];
                    foundVal = ests[i];
                }
            }

            // Performs quadratic minimization of the interpolated length.
            // Arbitrary of 8 iterations 
            for (uint i = 0; i < 8; i++)
            {
                // Define constants from the estimates and distances.
                float a0 = ests[1] - ests[2];
                float a1 = ests[2] - ests[0];
                float a2 = ests[0] - ests[1];
                float f2 = ests[1]*ests[1] - ests[2]*ests[2];
                float f0 = ests[2]*ests[2] - ests[0]*ests[0];
                float f1 = ests[0]*ests[0] - ests[1]*ests[1];
                float fNum = f2*dist[0] + f0*dist[1] + f1*dist[2];
                float den = a0*dist[0] + a1*dist[1] + a2*dist[2];

                // If the denominator is 0 the minimization has completed for some reason...
                if (den == 0.0f)
                    break;
                // This is the vertex of the parabola through the three (estimate, distance)
                // samples. The vertex can fall outside [0,1], so it is only accepted as the best
                // value when it lies within range.
                float u_tmp = 0.5f*fNum/den;
                Vector3 p_tmp = GetPosition(u_tmp);
                float pMag = (p_tmp - point).magnitude;

                // Check to see if the interpolated distance is less than the minDist
                if (pMag < minDist && u_tmp >= 0 && u_tmp <= 1)
                {
                    minDist = pMag;
                    foundVal = u_tmp;
                }

                int repIndex = -1;
                // Each call evaluates a Lagrange quadratic through three of the four candidates at
                // the fourth. The swap that gives the largest value decides which old estimate the
                // new sample replaces.
                float repWeight = DetermineQuadraticPolynomial(u_tmp, ests[0], ests[1], ests[2], dist[0], dist[1],
                                                               dist[2]);
                { // Replace largest
                    // Determines the value that produces the widest curve from the interpolant.
                    float tmpWeight = DetermineQuadraticPolynomial(ests[0], u_tmp, ests[1], ests[2], pMag, dist[1],
                                                                   dist[2]);
                    if (tmpWeight > repWeight)
                    {
                        repWeight = tmpWeight;
                        repIndex = 0;
                    }

                    tmpWeight = DetermineQuadraticPolynomial(ests[1], ests[0], u_tmp, ests[2], dist[0], pMag, dist[2]);
                    if (tmpWeight > repWeight)
                    {
                        repWeight = tmpWeight;
                        repIndex = 1;
                    }
                    tmpWeight = DetermineQuadraticPolynomial(ests[2], ests[0], ests[1], u_tmp, dist[0], dist[1], pMag);
                    if (tmpWeight > repWeight)
                    {
                        repWeight = tmpWeight;
                        repIndex = 2;
                    }
                }
                // Replaces the estimate with the largest polynomial differential with
                // the interpolated value.  This allows the estimate to be refined closer
                // to the actual point in the spline.
                if (repIndex != -1)
                {
                    dist[repIndex] = pMag;
                    ests[repIndex] = u_tmp;
                }
                else
                    break;
            }

            return foundVal;
        }

        /// <summary>
        ///     Determines the weight that the specific estimate has from the distance
        ///     constants and the point actually obtained from the distance function.
        /// </summary>
        /// <param name="test">The specific estimate.</param>
        /// <param name="est0"> One of the estimates.</param>
        /// <param name="est1"> One of the estimates.</param>
        /// <param name="est2"> One of the estimates.</param>
        /// <param name="dist0"> One of the distance constants.</param>
        /// <param name="dist1"> One of the distance constants.</param>
        /// <param name="dist2"> One of the distance constants.</param>
        /// <returns>The weight.</returns>
        private float DetermineQuadraticPolynomial(float test, float est0, float est1, float est2, float dist0,
                                                   float dist1, float dist2)
        {
            float l0 = (est0 - est1)*(est0 - est2);
            float l1 = (est1 - est0)*(est1 - est2);
            float l2 = (est2 - est0)*(est2 - est1);
            float d0 = (test - est1)*(test - est2);
            float d1 = (test - est0)*(test - est2);
            float d2 = (test - est0)*(test - est1);

            // Coincident estimates would divide by zero. MaxValue marks that combination as the
            // one to replace, so duplicates get pushed out.
            if (l0 == 0.0f || l1 == 0.0f || l2 == 0.0f)
                return float.MaxValue;
            
            float a0 = d0*dist0/l0;
            float a1 = d1*dist1/l1;
            float a2 = d2*dist2/l2;

            return (a0 + a1 + a2);
        }

        /// <summary>
        ///     Performs newtons method for an approximation for the point.
        /// </summary>
        /// <param name="point">The point to find.</param>
        /// <returns>The value of u closest to the point.</returns>
        private float IterateNewtonsMethod(ref Vector3 point, ref float estimate)
        {
            // The clamp keeps est ± 0.00025 inside [0,1] on the first pass.
            float est = Mathf.Clamp(estimate, .00025f, .99975f);
            float newEst = estimate;
            float minDist = float.MaxValue;

            /**
             * Approximates the value closer to the point by finding the point in
             * the spline t + e, t, t - e.  Equals the midpoint of these points and
             * subtracts it from the estimate and tries again until the minimum
             * distance is found.
             */

            // Approximating ep using 4.
            for (uint i = 0; i < 4; i++)
            {
                // epsilon = 0.00025.
                // Distance between the estimate and the point found.
                float u1 = est;
                float u_plus = est + .00025f;
                float u_minus = est - .00025f;
                Vector3 p1 = GetPosition(u1);
                Vector3 p_plus = GetPosition(u_plus);
                Vector3 p_minus = GetPosition(u_minus);

                Vector3 dirP1 = p1 - point;
                float magP1 = dirP1.magnitude;
                Vector3 dirP_plus = p_plus - point;
                float mag_plus = dirP_plus.magnitude;
                Vector3 dirP_minus = p_minus - point;
                float mag_minus = dirP_minus.magnitude;

                // Check to see if the distance found is the smallest in the vicinity.
                if (magP1 < minDist)
                {
                    newEst = u1;
                    minDist = magP1;
                }
                if (mag_plus < minDist)
                {
                    newEst = u_plus;
                    minDist = mag_plus;
                }
                if (mag_minus < minDist)
                {
                    newEst = u_minus;
                    minDist = mag_minus;
                }

                // Calculates the new estimate by subtracting the mid-point from the 
                // normal estimate.
                float derivP = mag_plus - magP1;
                float derivN = magP1 - mag_minus;
                // This is the central second difference of distance, divided by 0.00025 squared. A
                // flat or exactly linear neighbourhood gives 0 and ends the loop.
                float deriv = (derivP - derivN)/0.00025f/0.00025f;
                if (deriv == 0)
                    break;
                float div = (derivP/0.00025f)/deriv;
                est -= div;

                // If the derivative found is rounded to zero, then approximation is okay.
                if (div > -0.00001f && div < 0.00001f)
                {
                    break;
                }

                // Checks to see if the estimate is within a good range and does not 
                // exceed the boundaries of the spline.
                if (est < .00025f)
                {
                    break;
                }
                if (est > .99975f)
                {
                    break;
                }
            }
            return newEst;
        }

        // Determines the positions between p1 and p2 at one third and two thirds
        // respectively.
        private void GetCatmullPositions(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, out Vector3 posAt33,
                                         out Vector3 posAt66)
        {
            float v1 = 1.0f / 27;
            float v2 = 1.0f / 9;
            float v3 = 1.0f / 3;

            // A, B and C are the cubic, quadratic and linear Catmull-Rom coefficients. Because v1,
            // v2 and v3 are t³, t² and t for t = 1/3, the first sum evaluates the curve at one
            // third. The second sum scales them by 8, 4 and 2, which evaluates it at t = 2/3.
            Vector3 A = -p0 + 3 * p1 - 3 * p2 + p3;
            Vector3 B = 2 * p0 - 5 * p1 + 4 * p2 - p3;
            Vector3 C = -p0 + p2;

            posAt33 = (1.0f / 2.0f) * (v1 * A + v2 * B + v3 * C + 2 * p1);
            posAt66 = (1.0f / 2.0f) * ((8.0f * v1) * A + (4.0f * v2) * B + (2.0f * v3) * C + 2 * p1);
        }
    }
}
