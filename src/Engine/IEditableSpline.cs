/*
 * Exposes a spline for editing. Callers can query it by distance along the curve and read its
 * Bezier segments and vertices. Other operations move vertices and handles, change vertex types,
 * insert or delete vertices, open or close the curve, and scale it.
 */
namespace Engine
{
    public interface IEditableSpline
    {
        float GetEditableLength();
        bool IsEditableClosed();
        UnityEngine.Vector3 GetEditablePosition(float distance);
        UnityEngine.Vector3 GetEditableTangent(float distance);
        UnityEngine.Vector3 GetEditableNormal(float distance, UnityEngine.Vector3 up);
        UnityEngine.Vector3 GetEditableCurvature(float distance);
        UnityEngine.Vector3 GetEditableStart();
        UnityEngine.Vector3 GetEditableEnd();
        int GetEditableSegmentCount();
        BezierSegment GetEditableSegment(int index);
        int GetEditableVertexCount();
        UnityEngine.Vector3 GetEditableVertex(int index);
        /// <summary>
        /// Each handle is returned through an out parameter together with its own validity flag,
        /// which callers check before using the vector.
        /// </summary>
        void GetEditableVertexHandles(int index, out UnityEngine.Vector3 handleIn, out UnityEngine.Vector3 handleOut, out bool handleInValid, out bool handleOutValid);
        Spline.VertexType GetEditableVertexType(int index);
        void SetVertexPosition(int index, UnityEngine.Vector3 vertex);
        void SetHandleIn(int index, UnityEngine.Vector3 handle);
        void SetHandleOut(int index, UnityEngine.Vector3 handle);
        void SetVertexType(int index, Spline.VertexType type);
        /// <summary>
        /// The new vertex is placed after the given index and takes the given corner type.
        /// </summary>
        void AddVertex(int afterIndex, Spline.VertexType cornerType);
        void RemoveVertex(int index);
        /// <summary>
        /// Open and Close each take a flag that says whether to also remove or add the closing
        /// segment.
        /// </summary>
        void Open(bool removeSegment);
        void Close(bool addSegment);
        void Scale(float scale);
    }
}
