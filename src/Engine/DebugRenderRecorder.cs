/*
 * Records debug meshes, lines and strings into a ring of 256 DebugFrameRecording slots and replays
 * one slot or all of them. Record calls start recording the current slot on demand. FixedUpdate
 * and OnRenderObject end it and advance the slot only when vertices were recorded. LateUpdate
 * draws recorded meshes and OnRenderObject draws immediate content with a shared line material,
 * both from the slot picked by m_renderFrameOffset, or from every slot when m_renderAll is set.
 * Initialise allocates the slots; until it runs, the update and render callbacks return early.
 */
namespace Engine {
  using UnityEngine;

  public class DebugRenderRecorder : MonoBehaviour {

    private static DebugRenderRecorder m_instance = null;

    /// <summary>
    /// Slot count for the ring, used for allocation and wrap-around.
    /// </summary>
    private static int m_maxRingBufferSizee = 256;
    private int m_ringBufferIndex;
    private static Material m_lineMaterial;

    private DebugFrameRecording[] m_debugFrames;
    private bool m_renderAll = false;
    private int m_renderFrameOffset = 0;
    public bool m_renderVehicleCollisionMesh = false;

    /// <summary>
    /// Creates the shared material once, fills every slot with an empty recording and publishes
    /// this as the singleton; calling it again discards all recorded frames.
    /// </summary>
    public void Initialise() {
      CreateLineMaterial();
      m_debugFrames = new DebugFrameRecording[MaxRingBufferSize];

      for (int i = 0; i < MaxRingBufferSize; i++) {
        m_debugFrames[i] = new DebugFrameRecording();
      }

      m_ringBufferIndex = 0;

      m_instance = this;
    }

    public static DebugRenderRecorder Instance() {
      if (m_instance == null) {
        // The GameObject constructor adds the component, and Initialise is what assigns
        // m_instance; DontSave keeps the object out of saved scenes.
        GameObject recGameObj = new GameObject("DebugRenderRecorder", new System.Type[] { typeof(DebugRenderRecorder) });
        recGameObj.hideFlags = HideFlags.DontSave;

        DebugRenderRecorder recorder = recGameObj.GetComponent<DebugRenderRecorder>();
        recorder.Initialise();
      }

      return m_instance;
    }

    public void RecordMesh(Mesh mesh, GenericTransform transform, Material material) {
      BeingRecordingCheck();
      m_debugFrames[m_ringBufferIndex].RecordMesh(mesh, transform, material);
    }

    public void RecordWorldString(Vector3 pos, string str, Color32 colour) {
      BeingRecordingCheck();
      m_debugFrames[m_ringBufferIndex].RecordString(pos, str, colour, DebugFrameRecording.CoordinateSystem.WorldSpace);
    }

    public void RecordScreenString(Vector3 pos, string str, Color32 colour) {
      BeingRecordingCheck();
      m_debugFrames[m_ringBufferIndex].RecordString(pos, str, colour, DebugFrameRecording.CoordinateSystem.ScreenSpace);
    }

    public void RecordWorldLine(Vector3 start, Vector3 end, Color32 colour) {
      BeingRecordingCheck();
      m_debugFrames[m_ringBufferIndex].RecordLine(start, end, colour, DebugFrameRecording.CoordinateSystem.WorldSpace);
    }

    public void RecordScreenLine(Vector3 start, Vector3 end, Color32 colour) {
      BeingRecordingCheck();
      m_debugFrames[m_ringBufferIndex].RecordLine(start, end, colour, DebugFrameRecording.CoordinateSystem.ScreenSpace);
    }

    // Recording a ring buffer of independent frames
    public void BeingRecordingCheck() {
      if (m_debugFrames == null) {
        return;
      }

      // Starting lazily means a slot only enters recording when something is drawn, so frames
      // without debug output leave no open recording.
      if (!m_debugFrames[m_ringBufferIndex].IsRecording()) {
        m_debugFrames[m_ringBufferIndex].BeginRecording();
      }
    }

    public void EndRecordingCheck() {
      if (m_debugFrames == null) {
        return;
      }

      if (m_debugFrames[m_ringBufferIndex].IsRecording()) {
        m_debugFrames[m_ringBufferIndex].EndRecording();

        if (m_debugFrames[m_ringBufferIndex].HasRecordedVerts()) { // Only increment the ring buffer if we have recorded somthing.
          // Wraps from 255 back to 0, overwriting the oldest frame.
          m_ringBufferIndex = ((m_ringBufferIndex + 1) % MaxRingBufferSize);
        }
      }
    }

    public void LateUpdate() {
      if (m_debugFrames == null) {
        return;
      }

      if (m_renderAll) {
        for (int i = 0; i < MaxRingBufferSize; i++) {
          m_debugFrames[i].RenderMeshes();
        }
      } else {
        // Offset 0 picks the slot just before the write index, the most recently finished frame;
        // for example, write index 0 with offset 0 gives -1, wrapped to 255. The single wrap keeps
        // offsets 0 to 255 in range.
        int index = m_ringBufferIndex - (m_renderFrameOffset + 1);

        if (index < 0) {
          index = MaxRingBufferSize + index;
        }

        m_debugFrames[index].RenderMeshes();
      }
    }

    /// <summary>
    /// Ending here as well as in OnRenderObject closes a recording at each physics step, so content
    /// from one step lands in its own slot.
    /// </summary>
    public void FixedUpdate() {
      if (m_debugFrames == null) {
        return;
      }

      EndRecordingCheck();
    }

    public void OnRenderObject() {
      if (m_debugFrames == null) {
        return;
      }

      EndRecordingCheck();

      if (m_renderAll) {
        RenderAll();
      } else {
        int index = m_ringBufferIndex - (m_renderFrameOffset + 1);

        if (index < 0) {
          index = MaxRingBufferSize + index;
        }

        RenderFrameImmediate(index);
      }
    }

    private void RenderAll() {
      for (int i = 0; i < MaxRingBufferSize; i++) {
        RenderFrameImmediate(i);
      }
    }

    private void RenderFrameImmediate(int bufferIndex) {
      m_debugFrames[bufferIndex].RenderImmediate(m_lineMaterial);
    }

    private static void CreateLineMaterial() {
      // A destroyed Unity object tests false, so a destroyed material is rebuilt here.
      if (!m_lineMaterial) {
        Shader shader = Shader.Find("Hidden/Internal-Colored");
        m_lineMaterial = new Material(shader);
        m_lineMaterial.hideFlags = HideFlags.HideAndDontSave;

        // Standard alpha blending, back faces culled and no depth writes, so debug lines blend
        // over the scene without depth-rejecting geometry drawn after them.
        m_lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
        m_lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        m_lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Back);
        m_lineMaterial.SetInt("_ZWrite", 0);
      }
    }

    public static int MaxRingBufferSize {
      get {
        return m_maxRingBufferSizee;
      }
    }

    public void SetRenderAll(bool renderAll) {
      m_renderAll = renderAll;
    }

    public void SetFrameOffset(int offset) {
      m_renderFrameOffset = offset;
    }

    public void ShowVehicleCollisionMesh(bool showVehicleCollisionMesh) {
      m_renderVehicleCollisionMesh = showVehicleCollisionMesh;
    }
  }
}
