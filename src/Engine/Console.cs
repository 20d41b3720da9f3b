/*
 * Provides an in-game text console drawn as a translucent quad just in front of the active camera.
 * It slides in and out with a timed animation. Update reads typed characters and debounced special
 * keys into an InputBuffer, and handles command history, tab completion over registered command
 * names, and sending commands. SendCommand splits the text into a command word and arguments, runs
 * the handler registered in the shared static table, and appends each returned line to a capped,
 * timestamped output list. OnRenderObject draws the background, that output and the input line
 * with a blinking cursor. Initialise must run before anything else, because it creates the mesh,
 * material and font mesh used by everything else.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Engine
{
  public class Console : GameModule
  {
    /// <summary>
    /// Set by each constructor call, so Instance returns the most recently constructed console.
    /// </summary>
    static Console s_instance = null;
    public Console()
    {
      s_instance = this;
    }
    public static Console Instance()
    {
      return s_instance;
    }

    /// <summary>
    /// Bit flags so several held keys can be tracked at once in one value for debouncing.
    /// </summary>
    [System.Flags]
    enum SpecialKeys
    {
      eUpArrow=0x0001,
      eDownArrow=0x0002,
      eLeftArrow=0x0004,
      eRightArrow=0x0008,
      eHome=0x0010,
      eEnd=0x0020,
      eDelete=0x0040,
      eReturn=0x0080,
      eTab=0x0100,
      eEsc=0x0200
    }

    enum AnimState
    {
      eHidden,
      eAnimatingOn,
      eVisible,
      eAnimatingOff
    }

    AnimState m_state;

    FontMesh m_fontMesh;

    Mesh m_backgroundMesh;
    Material m_consoleBackgroundMaterial;
    AnimationCurve m_inCurve;
    AnimationCurve m_outCurve;

    //Position of input buffer
    Vector3 c_inputPosition = new Vector3( -0.78f, 0.015f, 0.0f );
    //Position of output text
    Vector3 c_outputPosition = new Vector3( -0.78f, 0.06f, 0.0f );
    //Amount to move output by every line
    Vector3 c_lineSpacing = new Vector3( 0.0f, 0.025f, 0.0f );
    //Maximum number of entries in output
    const int c_maxOutputEntries = 17;
    /// <summary>
    /// Holds at most c_maxOutputEntries lines. AddToOutput removes the oldest line on overflow.
    /// </summary>
    List<string> m_output = new List<string>( c_maxOutputEntries );
    //Max number of lines of command history to keep
    const int c_maxHistoryEntries = 20;
    List<string> m_history = new List<string>( c_maxHistoryEntries );

    InputBuffer m_inputBuffer = new InputBuffer();

    //Scalar for vertical position when animating
    const float c_verticalOffsetScale = 1.0f;
    //Speed of animation
    const float c_verticalAnimTime = 3.0f;

    float m_animTimer;
    float m_verticalOffset;

    //Colour for output text
    public Color m_outputColour = new Color();

    //How wide a line of output is
    int c_maxLineLength = 120;

    //Prefix for current command  buffer
    const string c_consoleInputPrefix = "> ";
    //Suffix displayed as cursor
    const string c_consoleInputSuffix = "|"; 

    //command, delegate
    //argument in - string array
    //return - string
    static Dictionary<string, System.Func<string[], string>> m_registeredHandlers = new Dictionary<string, System.Func<string[], string>>();

    /// <summary>
    /// Points one past the newest history entry after a send, so the first Up press shows the
    /// latest command.
    /// </summary>
    int m_currentHistoryIndex = 0;

    float m_inputBufferBlinkTimer = 0.0f;

    /// <summary>
    /// Counts Tab presses since completion started. ShowSuggestion wraps it with a modulo over the
    /// suggestion list.
    /// </summary>
    int m_concurrentTabPresses = 0;
    List<string> m_tabCompletionPossibles = new List<string>();

    bool m_tabCompletionActive = false;

    /// <summary>
    /// Previous holds keys seen held since all keys were last released. Current is rebuilt every
    /// frame by DebounceKey.
    /// </summary>
    SpecialKeys m_previousPressedKeys = (SpecialKeys)0;
    SpecialKeys m_currentHeldKeys = (SpecialKeys)0;

    const float c_currentRepeatTimerStartDelay = 0.25f;
    const float c_currentRepeatTimerDelay = 0.05f;
    /// <summary>
    /// One timer shared by all special keys. It is reset only when no special key is held.
    /// </summary>
    float m_currentRepeatTimer = 0.0f;
    bool m_isAutoRepeating = false;

    /// <summary>
    /// The OSD camera lookup by name is cached while the console is shown and redone after it
    /// hides.
    /// </summary>
    bool m_osdCameraDirty = true;
    Camera m_osdCamera = null;

    /// <summary>
    /// Builds a 1.6 by 0.5 quad whose bottom edge sits on the local origin. The material is
    /// alpha-blended, with no culling and no depth writes, so it overlays the scene. The background
    /// is white at 0.75 alpha.
    /// </summary>
    public override void Initialise()
    {
      //Create background mesh
      m_backgroundMesh = new Mesh();
      m_backgroundMesh.Clear();

      Vector3[] vertices = new Vector3[4];
      int[] indices = new int[6];

      float halfwidth = 0.8f;
      float height = 0.5f;

      vertices[0] = new Vector3( -halfwidth, 0.0f, 0.0f );
      vertices[1] = new Vector3( halfwidth, 0.0f, 0.0f );
      vertices[2] = new Vector3( halfwidth, height, 0.0f );
      vertices[3] = new Vector3( -halfwidth, height, 0.0f );


      // Two triangles, (0,1,2) and (0,2,3), cover the quad.
      indices[0] = 0;
      indices[1] = 1;
      indices[2] = 2;
      indices[3] = 0;
      indices[4] = 2;
      indices[5] = 3;

      m_backgroundMesh.vertices = vertices;
      m_backgroundMesh.triangles = indices;
      m_backgroundMesh.RecalculateBounds();

      //Create material
      Shader shader = Shader.Find( "Hidden/Internal-Colored" ); 

      m_consoleBackgroundMaterial = new Material( shader );
      m_consoleBackgroundMaterial.hideFlags = HideFlags.HideAndDontSave;

      //Set blend state
      m_consoleBackgroundMaterial.SetInt( "_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha );
      m_consoleBackgroundMaterial.SetInt( "_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha );
      //Turn off backface culling and z writes
      m_consoleBackgroundMaterial.SetInt( "_Cull", (int)UnityEngine.Rendering.CullMode.Off );
      m_consoleBackgroundMaterial.SetInt( "_ZWrite", 0 );
      Color col;
      col.a = 0.75f;
      col.r = 1.0f;
      col.g = 1.0f;
      col.b = 1.0f;
      SetColour( col );

      m_outputColour.a = 1.0f;
      m_outputColour.r = 0.3254902f;
      m_outputColour.g = 0.27058825f;
      m_outputColour.b = 0.27058825f;

      // The in-curve is read backwards in Update, so the offset goes from 1 at the start down to 0
      // when fully shown. The out-curve is read forwards from its key at 0, so it starts at no
      // offset.
      m_inCurve = new AnimationCurve( new Keyframe[] { new Keyframe( 0.0f, 0.0f, 0.0f, 0.0f ), new Keyframe( 1.0f, 1.0f, 2.0f, 2.0f ) } );
      m_outCurve = new AnimationCurve( new Keyframe[] { new Keyframe( 2.0f, 2.0f, 0.0f, 0.0f ), new Keyframe( 0.0f, 0.0f, 1.0f, 1.0f ) } );

      m_fontMesh = new FontMesh();
      m_inputBuffer.Clear();

      RegisterConsoleCommandHandler( "timemult", cmdTimeMult );
    }

    public bool IsActive()
    {
      return m_state != AnimState.eHidden;
    }

    public void Show()
    {
      // Only acts when fully hidden, so calls during an animation are ignored. The welcome line is
      // added only while the output is empty.
      if( m_state == AnimState.eHidden )
      {
        m_animTimer = 0.0f;
        m_state = AnimState.eAnimatingOn;

        m_fontMesh.RefreshTexture();

        if( m_output.Count == 0 )
        {
          AddToOutput( "Welcome to the Micro Machines console" );
        }
      }
    }

    public void Hide()
    {
      if( m_state == AnimState.eVisible )
      {
        m_animTimer = 0.0f;    
        m_state = AnimState.eAnimatingOff;
      }
    }

    public override void Update()
    {
      // GetKey is true on every held frame. Because Show and Hide only act from the hidden and
      // visible states, holding the key does nothing mid-animation, but it toggles again once an
      // animation finishes.
      if( Input.GetKey( KeyCode.BackQuote ) )
      {
        if( m_state == AnimState.eHidden )
        {
          Show();
        }
        else if( m_state == AnimState.eVisible )
        {
          Hide();
        }
      }

      if( m_state != AnimState.eHidden )
      {
        //Update input blink timer
        m_inputBufferBlinkTimer += Time.unscaledDeltaTime;
        // The timer cycles over one second. OnRenderObject shows the cursor during the second half
        // of each cycle.
        if( m_inputBufferBlinkTimer > 1.0f )
        {
          m_inputBufferBlinkTimer = 0.0f;
        }
        m_currentRepeatTimer += Time.unscaledDeltaTime;

        //Process any char key presses
        if( !string.IsNullOrEmpty( Input.inputString ) )
        {
          m_tabCompletionActive = false;
          string s =  FontMesh.ValidCharacters;
          char c;
          foreach( char ch in Input.inputString )
          {
            c = ch;
            //Check for valid characters and does not contain tilde due to console OSD opening on release and showing tilde
            if( ( s.IndexOf( c ) != -1 ) && ( c != '`' ) )
            {
              m_inputBuffer.Add( c );
            }
            //Backspace
            else if( c == ( char )8 )
            {
              m_inputBuffer.Delete( InputBuffer.DeleteType.eFromLeft );
            }
            //Carriage return
            else if( c == ( char )13 )
            {
              // The Return key below may also call SendCommand in the same frame. The second call
              // finds the buffer already cleared and does nothing.
              SendCommand();
            }
          }
        }

        //Process special characters
        m_currentHeldKeys = 0;
        // The chain is an else-if, so at most one special key acts per frame. Keys later in the
        // chain are only sampled when no earlier one fired.
        if( DebounceKey( KeyCode.Return, SpecialKeys.eReturn ) || DebounceKey( KeyCode.KeypadEnter, SpecialKeys.eReturn ) )
        {
          SendCommand();
        }
        else if( DebounceKey( KeyCode.Delete, SpecialKeys.eDelete ) )
        {
          m_inputBuffer.Delete( InputBuffer.DeleteType.eFromRight );
        }
        else if( DebounceKey( KeyCode.UpArrow, SpecialKeys.eUpArrow ) )
        {
          // Up and Down clamp to the stored entries. Down stops on the newest entry rather than
          // returning to an empty line.
          if( m_currentHistoryIndex > 0 )
          {
            m_currentHistoryIndex -= 1;
            m_inputBuffer.Set( m_history[ m_currentHistoryIndex ] );
          }
        }
        else if( DebounceKey( KeyCode.DownArrow, SpecialKeys.eDownArrow ) )
        {
          if( m_currentHistoryIndex < ( m_history.Count - 1 ) )
          {
            m_currentHistoryIndex += 1;
            m_inputBuffer.Set( m_history[ m_currentHistoryIndex ] );
          }
        }
        else if( DebounceKey( KeyCode.LeftArrow, SpecialKeys.eLeftArrow ) )
        {
          m_inputBuffer.MoveEditPoint( InputBuffer.MoveType.eLeft );
        }
        else if( DebounceKey( KeyCode.RightArrow, SpecialKeys.eRightArrow ) )
        {
          m_inputBuffer.MoveEditPoint( InputBuffer.MoveType.eRight );
        }
        else if( DebounceKey( KeyCode.Home, SpecialKeys.eHome ) )
        {
          m_inputBuffer.MoveEditPoint( InputBuffer.MoveType.eStartOfBuffer );
        }
        else if( DebounceKey( KeyCode.End, SpecialKeys.eEnd ) )
        {
          m_inputBuffer.MoveEditPoint( InputBuffer.MoveType.eEndOfBuffer );
        }
        else if( DebounceKey( KeyCode.Tab, SpecialKeys.eTab )  )
        {
          // The first Tab builds suggestions from the current text and shows index 0. Later Tabs
          // step through them, and Shift+Tab steps back, wrapping from 0 to the last entry.
          if( m_tabCompletionActive == false )
          {
            m_concurrentTabPresses = 0;
            m_tabCompletionActive = true;

            BuildSuggestions();
            ShowSuggestion( m_concurrentTabPresses );
          }
          else
          {
            if( Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ) )
            {
              --m_concurrentTabPresses;
              if( m_concurrentTabPresses < 0 )
              {
                m_concurrentTabPresses = m_tabCompletionPossibles.Count - 1;
              }
            }
            else
            {
              ++m_concurrentTabPresses;
            }
            ShowSuggestion( m_concurrentTabPresses );
          }
        }
        else if( DebounceKey( KeyCode.Escape, SpecialKeys.eEsc ) )
        {
          m_inputBuffer.Clear();
        }

        // Any held special key other than Tab ends the completion cycle, so the next Tab rebuilds
        // suggestions from the edited text.
        if( m_currentHeldKeys != 0 && m_currentHeldKeys != SpecialKeys.eTab )
        {
          m_tabCompletionActive = false;
        }

        // With no special key held, the debounce state resets, so the next press fires at once.
        if( m_currentHeldKeys == 0 )
        {
          m_previousPressedKeys = 0;
          m_currentRepeatTimer = 0.0f;
          m_isAutoRepeating = false;
        }
      }

      //Perform animation
      if( m_state == AnimState.eAnimatingOn )
      {
        // The timer advances three times faster than real time, so each slide takes about a third
        // of a second. Unscaled time keeps it independent of timemult.
        m_animTimer += Time.unscaledDeltaTime * c_verticalAnimTime;
        if( m_animTimer >= 1.0f )
        {
          m_animTimer = 1.0f;
          m_state = AnimState.eVisible;
        }      

        m_verticalOffset = m_inCurve.Evaluate( 1.0f - m_animTimer ) * c_verticalOffsetScale; 
      }


      if( m_state == AnimState.eAnimatingOff )
      {
        m_animTimer += Time.unscaledDeltaTime * c_verticalAnimTime;
        if( m_animTimer >= 1.0f )
        {
          m_animTimer = 1.0f;
          m_state = AnimState.eHidden;
        }      

        m_verticalOffset = m_outCurve.Evaluate( m_animTimer ) * c_verticalOffsetScale;
      }
    }

    /// <summary>
    /// Sorts the registered command names, then lists those starting with the typed text, followed
    /// by those that only contain it elsewhere. For example, typing "mult" lists "timemult" in the
    /// second group. Empty text matches every command.
    /// </summary>
    void BuildSuggestions()
    {
      m_tabCompletionPossibles.Clear();
      List<string> sortVerbs = new List<string>();
      foreach( var verb in m_registeredHandlers )
      {
        sortVerbs.Add( verb.Key );
      }
      sortVerbs.Sort( ( string a, string b ) => { return string.Compare( a, b ); } );

      foreach( var key in sortVerbs )
      {
        if( key.StartsWith( m_inputBuffer.Text ) )
        {
          m_tabCompletionPossibles.Add( key );
        }
      }

      foreach( var key in sortVerbs )
      {
        if( key.IndexOf( m_inputBuffer.Text ) != -1 && !m_tabCompletionPossibles.Contains( key ) )
        {
          m_tabCompletionPossibles.Add( key );
        }
      }
    }

    void ShowSuggestion( int tabCompletionIndex )
    {
      if( m_tabCompletionPossibles.Count > 0 )
      {
        // The modulo wraps the ever-growing press count. With 3 suggestions, the fourth press
        // gives index 3 % 3 = 0.
        int index = tabCompletionIndex % m_tabCompletionPossibles.Count;
        m_inputBuffer.Set( m_tabCompletionPossibles[index] );
      }
    }

    void SendCommand()
    {
      if( !string.IsNullOrEmpty( m_inputBuffer.Text ) )
      {
        List<string> args = new List<string>();
        // Split with an empty separator array splits on whitespace, so "timemult 2" gives the
        // command "timemult" and the arguments ["2"]. Repeated spaces produce empty arguments.
        args.AddRange( m_inputBuffer.Text.Split( new char[] {} ) );

        System.IO.StringReader reader;
        if( args.Count > 1 )
        {
          string command = args[ 0 ];
          args.RemoveAt( 0 );
          reader = new System.IO.StringReader( ExecuteConsoleCommand( command, args.ToArray() ) );
        }
        else
        {
          reader = new System.IO.StringReader( ExecuteConsoleCommand( args[ 0 ], new string[] {} ) );
        }

        string line;
        // A handler's reply can span several lines. Each line becomes its own output entry.
        while( ( line = reader.ReadLine() ) != null )
        {
          AddToOutput( line );
        }

        m_history.Add( m_inputBuffer.Text );

        // History keeps the newest c_maxHistoryEntries commands, dropping the oldest first.
        if( m_history.Count > c_maxHistoryEntries )
        {
          m_history.RemoveAt( 0 );
        }
        m_currentHistoryIndex = m_history.Count;


        m_inputBuffer.Clear();

        m_fontMesh.RefreshTexture();
      }
    }
    /// <summary>
    /// Returns true on the first frame a key is held. If it stays held, it returns true again after
    /// 0.25 s and then every 0.05 s. Each call that sees the key held also records it in
    /// m_currentHeldKeys.
    /// </summary>
    bool DebounceKey( KeyCode keyCode, SpecialKeys specialKey )
    {
      if( Input.GetKey( keyCode ) )
      {
        bool previouslyPressed = ( m_previousPressedKeys & specialKey ) != 0;
        m_previousPressedKeys |= specialKey;
        m_currentHeldKeys |= specialKey;
        if( previouslyPressed )
        {
          if( m_isAutoRepeating )
          {
            if( m_currentRepeatTimer > c_currentRepeatTimerDelay )
            {
              m_currentRepeatTimer = 0.0f;
              return true;
            }
          }
          else
          {
            if( m_currentRepeatTimer > c_currentRepeatTimerStartDelay )
            {
              m_isAutoRepeating = true;
              m_currentRepeatTimer = 0.0f;
              return true;
            }
          }
        }
        else
        {
          return true;
        }
      }
      return false;
    }

    void AddToOutput( string text )
    {
      // Text is wrapped into chunks of c_maxLineLength characters, each prefixed with the same UTC
      // timestamp. The prefix does not count toward the length. A 250-character message becomes
      // lines of 120, 120 and 10 characters. An empty message adds nothing.
      string prefix = Engine.UiCommon.TimeFormatter.ForceGetUTCTime().ToString( "[HH:mm:ss] " );

      while( text.Length > c_maxLineLength )
      {
        m_output.Add( prefix + text.Substring( 0, c_maxLineLength ) );
        if( m_output.Count > c_maxOutputEntries )
        {
          m_output.RemoveAt( 0 );
        }

        text = text.Substring( c_maxLineLength );
      }

      if( text.Length > 0 )
      {
        m_output.Add( prefix + text );
        if( m_output.Count > c_maxOutputEntries )
        {
          m_output.RemoveAt( 0 );
        }
      }
    }

    public void SetColour( Color col )
    {
      // Requires Initialise to have created the material.
      m_consoleBackgroundMaterial.SetColor( "_Color", col );
    }

    public override void OnRenderObject()
    {
      if( m_state != AnimState.eHidden )
      {
        Camera cam = null;
        bool isOSDCam = false;
        if( m_osdCameraDirty )
        {
          GameObject osdCameraGo = GameObject.Find( "OSDCamera" );
          if( osdCameraGo != null )
          {
            m_osdCamera = osdCameraGo.GetComponent<Camera>();
          }
          m_osdCameraDirty = false;
        }

        // Uses the OSD camera when it is active. Otherwise it falls back to Camera.current,
        // overridden by the last enabled camera the CameraManager reports.
        if( m_osdCamera != null && m_osdCamera.isActiveAndEnabled )
        {
          cam = m_osdCamera;
          isOSDCam = true;
        }
        else
        {
          cam = Camera.current;
          CameraManager cc = CameraManager.Instance();
          if( cc != null )
          {
            int count = cc.GetCameraCount();
            for( int i = 0; i < count; ++i )
            {
              IRenderCamera camera = cc.GetCamera( i );
              if( camera.IsEnabled() )
              {
                cam = camera.GetCameraObject();
              }
            }
          }          
        }

        Transform camTransform = cam.transform;
        Vector3 camPos = camTransform.position;
        // The quad is placed just beyond the near clip plane, so it is drawn in front of the scene
        // without being clipped.
        camPos += camTransform.forward * ( 0.001f + cam.nearClipPlane );

        // This is the full frustum height at the near plane, 2·near·tan(fov/2). With near 0.3 and
        // fov 60 it is about 0.346. Width is set equal to height, so local units scale the same in
        // both directions.
        float nominalHeight = cam.nearClipPlane * Mathf.Tan( cam.fieldOfView * 0.5f * Mathf.Deg2Rad ) * 2.0f;
        if( isOSDCam )
        {
          // The negative scale flips the console's vertical axis for the OSD camera.
          nominalHeight *= 100; //OSD Camera is way small
          nominalHeight = -nominalHeight; //Flip upside down
        }

        float nominalWidth = nominalHeight;

        //Move up the background mesh over time on animate
        Matrix4x4 animMtx = Matrix4x4.TRS( new Vector3( 0, m_verticalOffset, 0 ), Quaternion.identity, Vector3.one );

        // The animation offset is applied in local units before the camera scaling, so it moves
        // the console by whole console heights.
        Matrix4x4 objMtx = Matrix4x4.TRS( camPos, camTransform.rotation, new Vector3( nominalWidth, nominalHeight, 1.0f ) ) * animMtx;
    
        //Draw background quad
        m_consoleBackgroundMaterial.SetPass( 0 );
        UnityEngine.Graphics.DrawMeshNow( m_backgroundMesh, objMtx );

        //Draw output
        Vector3 pos = c_outputPosition;

        m_fontMesh.Begin();
        // Output is drawn newest first at the lowest line, rising by c_lineSpacing. The 17th line
        // sits at 0.06 + 16·0.025 = 0.46, inside the 0.5-high quad.
        for( int i = m_output.Count - 1; i >= 0; --i )
        {
          m_fontMesh.AddString( pos, m_outputColour, m_output[i] );
          pos += c_lineSpacing;
        }
        m_fontMesh.End();

        m_fontMesh.Render( objMtx );

        m_fontMesh.Begin();
        string inputBuffer;
        if( m_inputBufferBlinkTimer > 0.5f )
        {
          inputBuffer = c_consoleInputPrefix + m_inputBuffer.TextBeforeEditPoint + c_consoleInputSuffix + m_inputBuffer.TextAfterEditPoint;
        }
        else
        {
          inputBuffer = c_consoleInputPrefix + m_inputBuffer.Text;
        }

        // Over-long input keeps its last c_maxLineLength characters, so the end being typed stays
        // visible.
        if( inputBuffer.Length > c_maxLineLength )
        {
          inputBuffer = inputBuffer.Substring( inputBuffer.Length - c_maxLineLength,  c_maxLineLength );        
        }

        m_fontMesh.AddString( c_inputPosition, Color.black, inputBuffer );
        m_fontMesh.End();

        m_fontMesh.Render( objMtx );
      }
      else
      {
        m_osdCameraDirty = true;
        m_osdCamera = null;
      }
    }

    //Utility methods
    public static void RegisterConsoleCommandHandler( string command, System.Func<string[], string> action )
    {
      // The first registration of a name wins. Later ones with the same name are ignored.
      if( !m_registeredHandlers.ContainsKey( command ) )
      {
        m_registeredHandlers.Add( command, action );
      }
    }

    public static void UnregisterConsoleCommandHandler( string command, System.Func<string[], string> action )
    {
      if( m_registeredHandlers.ContainsKey( command ) )
      {
        // Removal happens only if the stored delegate equals the one passed, so one caller cannot
        // unregister another's handler.
        if( m_registeredHandlers[command] == action )
        {
          m_registeredHandlers.Remove( command );
        }
      }
    }

    /// <summary>
    /// An unknown command returns a message instead of throwing, and it is shown like any other
    /// reply.
    /// </summary>
    public static string ExecuteConsoleCommand( string command, string[] args )
    {
      System.Func<string[], string> commandDelegate;
      if( m_registeredHandlers.TryGetValue( command, out commandDelegate ) )
      {
        return commandDelegate( args );
      }
      return "Console: Command '" + command + "' not found";
    }

    string cmdTimeMult( string[] args )
    {
      if( args.Length != 1 )
      {
        return "Usage: timemult <float>\n<float> is the time scalar";
      }
      // A non-numeric argument returns the usage text.
      float multiplier;
      if( !float.TryParse( args[0], out multiplier ) )
      {
        return "Usage: timemult <float>\n<float> is the time scalar";
      }
      // Zero and negative values are refused, and timeScale is left unchanged.
      if( multiplier > 0.0f )
      {
        Time.timeScale = multiplier;
        return "Time scalar set to " + multiplier;
      }
      else
      {
        return "Cannot set negative or zero time scalar";
      }
    }
  }

  //Input text buffer with editting abilities
  public class InputBuffer
  {
    public enum DeleteType {
      eFromLeft,
      eFromRight
    }
    
    public enum MoveType {
      eLeft,
      eRight,
      eStartOfBuffer,
      eEndOfBuffer
    }

    /// <summary>
    /// The buffer is null until Set or Clear runs. The edit point is an insertion index from 0 to
    /// the buffer's length.
    /// </summary>
    string m_buffer;
    int m_currentEditPoint = 1;

    public string Text
    {
      get { return m_buffer; }
    }
    public string TextBeforeEditPoint
    {
      // The length is clamped, so an edit point past the end returns the whole buffer.
      get { return (m_buffer.Substring( 0, m_currentEditPoint >= m_buffer.Length ? System.Math.Max( m_buffer.Length, 0 ) : m_currentEditPoint )); }
    }
    public string TextAfterEditPoint
    {
      get { return m_currentEditPoint >= m_buffer.Length ? string.Empty : m_buffer.Substring( m_currentEditPoint ); }
    }
   
    public void Add( char c )
    {
      // Inserts at the edit point and advances past the new character. With "ab" and the edit
      // point at 1, adding 'x' gives "axb" with the edit point at 2.
      string left = m_buffer.Substring( 0, m_currentEditPoint );
      string right = m_currentEditPoint < m_buffer.Length ? m_buffer.Substring( m_currentEditPoint ) : string.Empty;

      m_buffer = left + c + right;
      m_currentEditPoint += 1;
    }

    public void Clear()
    {
      Set( string.Empty );
    }

    public void Set( string s )
    {
      m_buffer = s;
      // Putting the edit point at the end means history recall and tab completion leave the cursor
      // after the text.
      m_currentEditPoint = m_buffer.Length;
    }

    public void Delete( DeleteType type )
    {
      if( m_buffer.Length > 0 )
      {
        // eFromLeft removes the character before the edit point, like backspace, and moves left.
        // eFromRight removes the character at the edit point and leaves it in place.
        if( type == DeleteType.eFromLeft )
        {
          if( m_currentEditPoint > 0 )
          {
            string left = m_buffer.Substring( 0, m_currentEditPoint - 1 );
            string right = m_currentEditPoint < m_buffer.Length ? m_buffer.Substring( m_currentEditPoint ) : string.Empty;
            
            m_buffer = left + right;
            m_currentEditPoint -= 1;
          }
        }
        else if( type == DeleteType.eFromRight )
        {
          if( m_currentEditPoint < m_buffer.Length )
          {
            string left = m_buffer.Substring( 0, m_currentEditPoint );
            string right = m_buffer.Substring( m_currentEditPoint + 1 );
            m_buffer = left + right;
          }
        }
      }
    }

    /// <summary>
    /// Left and Right stop at the buffer's bounds. Home and End jump straight to 0 or to the
    /// length.
    /// </summary>
    public void MoveEditPoint( MoveType type )
    {
      switch( type )
      {
        case MoveType.eLeft:
          if( m_currentEditPoint > 0 )
          {
            m_currentEditPoint -= 1;
          }
          break;
        case MoveType.eRight:
          if( m_currentEditPoint < m_buffer.Length )
          {
            m_currentEditPoint += 1;
          }
          break;
        case MoveType.eStartOfBuffer:
          m_currentEditPoint = 0;
          break;
        case MoveType.eEndOfBuffer:
          m_currentEditPoint = m_buffer.Length;
          break;
      }
    }
  }

}
