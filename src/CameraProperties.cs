/*
 * Holds one camera tuning object for each camera situation: top down, intro, solo and group
 * elimination intros, outro, elimination play, local deathmatch play and elimination celebration.
 * Each is a serialized field behind a read-only getter. Callers get the shared object, not a copy,
 * so changing its fields affects every later reader.
 */
using UnityEngine;

using Engine;
using Engine.GVDB;
using Gameplay;

/// <summary>
/// The id 0, the friendly name and the startup loading flag are set through the engine's GameAsset
/// attribute.
/// </summary>
[GameAsset(0, FriendlyName = "Camera", LoadAtStartup = true)]
public class CameraProperties : GVDBAsset
{
	// Top Down

	[SerializeField]
	private TopDownCameraProperties m_topDown = new TopDownCameraProperties();
	public TopDownCameraProperties TopDown { get { return m_topDown; } }

	// Intro
	[SerializeField]
	private IntroCameraProperties m_intro = new IntroCameraProperties();
	public IntroCameraProperties Intro { get { return m_intro; } }
	
	// Solo Elimination
	[SerializeField]
	private IntroCameraProperties m_soloEliminationIntro = new IntroCameraProperties();
	public IntroCameraProperties SoloEliminationIntro { get { return m_soloEliminationIntro; } }

	// Group Elimination
	[SerializeField]
	private IntroCameraProperties m_groupEliminationIntro = new IntroCameraProperties();
	public IntroCameraProperties GroupEliminationIntro { get { return m_groupEliminationIntro; } }

	// Outro
	[SerializeField]
	private OutroCameraProperties m_outro = new OutroCameraProperties();
	public OutroCameraProperties Outro { get { return m_outro; } }
	
	// Elimination - Playing
	
	[SerializeField]
	private EliminationPlayingCameraProperties m_eliminationPlaying = new EliminationPlayingCameraProperties();
	public EliminationPlayingCameraProperties EliminationPlaying { get { return m_eliminationPlaying; } }
	
	// Local Deathmatch - Playing
	
	[SerializeField]
	private LocalDeathmatchCameraProperties m_localDeathmatchPlaying = new LocalDeathmatchCameraProperties();
	public LocalDeathmatchCameraProperties LocalDeathmatchPlaying { get { return m_localDeathmatchPlaying; } }

	// Elimination - Celebration
	
	[SerializeField]
	private EliminationCelebrationCameraProperties m_eliminationCelebration = new EliminationCelebrationCameraProperties();
	public EliminationCelebrationCameraProperties EliminationCelebration { get { return m_eliminationCelebration; } }
}
