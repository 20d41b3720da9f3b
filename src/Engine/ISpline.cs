/*
 * Read-only spline queries for length, closedness and endpoints, plus position, tangent, normal
 * and curvature at a parameter p; GetNormal takes an up vector as its reference.
 */
using UnityEngine;
namespace Engine
{
    public interface ISpline
    {
        float GetLength();
        bool IsClosed();
        Vector3 GetPosition(float p);
        Vector3 GetTangent(float p);
        Vector3 GetNormal(float p, Vector3 up);
        Vector3 GetCurvature(float p);
        Vector3 GetStart();
        Vector3 GetEnd();
    }
}
