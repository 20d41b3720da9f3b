/*
 * Routes game log calls to the Unity console and, when network logging is enabled, to TCP viewers
 * on the local network. Every public Log, Warning, Error, Assert and Warn wrapper funnels into
 * LogInternal. LogInternal asks DebugEntryManager for the group's entry and drops plain logs that
 * entry hides. It then decorates the text with timestamp, group tag and the calling type and
 * method, writes it through UnityEngine.Debug, and passes the raw text to NetworkLog. The network
 * side shares static state: a TCP listener that accepts viewers into m_connectedClients, and a UDP
 * multicast client that Broadcast uses to announce where to connect. InitialiseNetworkLogging has
 * to run before Broadcast or ShutdownNetworkLogging.
 */
namespace Engine {
  using System;
  using System.Net;
  using System.Net.Sockets;
  using System.Text;
  using Steam;

  public static class DebugLog {

    #region Types

    /// <summary>
    /// Chooses which UnityEngine.Debug method LogInternal writes with; only Log entries can be
    /// hidden by the group entry, while warnings and errors always reach the console.
    /// </summary>
    public enum LogType {
      Log,
      Warning,
      Error
    };
    #endregion

    /// <summary>
    /// Bound by InitialiseNetworkLogging to the first free port in its range; OnAccept re-arms it
    /// after each accepted viewer.
    /// </summary>
    private static TcpListener m_listener;
    private static UdpClient m_broadcastClient;
    private static IPEndPoint m_broadcastEndpoint;
    /// <summary>
    /// Gate for the network methods: while false, initialise, shutdown, broadcast and NetworkLog
    /// all return at once.
    /// </summary>
    private static bool m_enableNetworkLogging = false;
    /// <summary>
    /// Viewer sockets: OnAccept adds them, and DisconnectClient removes one after a send that
    /// throws or sends zero bytes.
    /// </summary>
    private static System.Collections.Generic.List<Socket> m_connectedClients = new System.Collections.Generic.List<Socket>();

    private enum NetworkLogLevel {
      Log,
      Warning,
      Error
    }

    private static string getColorEndHelper() {
      return string.Empty;
    }

    private static string getColorHelper(DebugEntryManager.Entry groupEntry) {
      return string.Empty;
    }


    private static string getStaticTagHelper(System.Diagnostics.StackFrame sf) {
      return sf.GetMethod().IsStatic ? " (static)" : string.Empty;
    }

    /// <summary>
    /// Produces a bracketed UTC time such as [14:05:09.25]; the FFF specifier drops trailing zeros,
    /// and drops the dot too when the fraction is zero, so the width varies.
    /// </summary>
    private static string getTimestampHelper(DebugEntryManager.Entry groupEntry) {
      if (groupEntry.ShouldShowTimestamp()) {
        return "[" + UiCommon.TimeFormatter.ForceGetUTCTime().ToString("HH:mm:ss.FFF") + "]";
      }
      return string.Empty;
    }

    /// <summary>
    /// Prefers the parent's full name, falls back to the entry's own full name, and yields nothing
    /// if both are empty.
    /// </summary>
    private static string getParentTagHelper(DebugEntryManager.Entry groupEntry) {
      if (groupEntry.Parent != null && !string.IsNullOrEmpty(groupEntry.Parent.FullName)) {
        return "[" + groupEntry.Parent.FullName + "]";
      } else if (!string.IsNullOrEmpty(groupEntry.FullName)) {
        return "[" + groupEntry.FullName + "]";
      }

      return string.Empty;
    }
    /// <summary>
    /// stackTraceLevel counts frames from this method: 0 is LogInternal, 1 the public wrapper, 2
    /// the code that called the wrapper, which is why every wrapper passes 2. A helper added
    /// between the wrapper and this method would shift it.
    /// </summary>
    private static void LogInternal(string logContent, string group, int stackTraceLevel, LogType logType) {
      DebugEntryManager.Entry groupEntry = DebugEntryManager.Instance().GetGroupEntry(group, stackTraceLevel);

      // early out if the entry manager thinks this log should not be printed.
      if (logType == LogType.Log && !groupEntry.ShouldShowLog()) {
        return;
      }

      // The trace is captured here, so frame numbers are relative to LogInternal itself.
      System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
      System.Diagnostics.StackFrame sf = st.GetFrame(stackTraceLevel);

      // Example: with timestamps on and a parent named Vehicle, a call from Player.Update gives
      // [14:05:09.25][Vehicle]Player.Update, a newline, then the content; the colour helpers add
      // nothing at {2} and {5}.
      string decoratedLogString = string.Format("{0}{1}{2}{3}.{4}{5}\n{6}", getTimestampHelper(groupEntry) /*{0}*/,
                                                getParentTagHelper(groupEntry) /*{1}*/, getColorHelper(groupEntry) /*{2}*/, sf.GetMethod().DeclaringType.Name /*{3}*/,
                                                sf.GetMethod().Name /*{4}*/, getColorEndHelper() /*{5}*/, logContent /*{6}*/);
      switch (logType) {
      case LogType.Log:
        UnityEngine.Debug.Log(decoratedLogString);
        break;
      case LogType.Warning:
        UnityEngine.Debug.LogWarning(decoratedLogString);
        break;
      case LogType.Error:
        UnityEngine.Debug.LogError(decoratedLogString);
        break;
      }

      // The network copy gets the undecorated content; NetworkLog builds its own framing from the
      // group entry.
      NetworkLog(logContent, groupEntry);
    }

    /// <summary>
    /// Logs the string in plain text at the application log level, no decoration or coloration is applied.
    /// </summary>
    /// <param name="logContent"></param>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void Log(string logContent) {
      LogInternal(logContent, null, 2, LogType.Log);
    }

    /// <summary>
    /// ENABLE_DEBUG_LOG must be defined where a call is compiled; otherwise the call, including
    /// evaluation of its arguments, is removed.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogChannel(string channel, string logContent) {
      LogInternal(logContent, channel, 2, LogType.Log);
    }

    /// <summary>
    /// Logs the string in plain text at the application log level, no decoration or coloration is applied.
    /// </summary>
    /// <param name="logContent"></param>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogF(string format, params object[] objects) {
      // Formatting happens before the group filter in LogInternal, so it is paid even for hidden
      // logs, and a format string that does not match its arguments throws FormatException here.
      string logContent = string.Format(format, objects);
      LogInternal(logContent, null, 2, LogType.Log);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogChannelF(string channel, string format, params object[] objects) {
      string logContent = string.Format(format, objects);

      LogInternal(logContent, channel, 2, LogType.Log);
    }

    /// <summary>
    /// Logs the string in plain text at the application error level, no decoration or coloration is applied.
    /// </summary>
    /// <param name="logContent"></param>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogError(string logContent) {
      LogInternal(logContent, null, 2, LogType.Error);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogErrorChannel(string group, string logContent) {
      LogInternal(logContent, group, 2, LogType.Error);
    }

    /// <summary>
    /// Logs the string in plain text at the application error level, no decoration or coloration is applied.
    /// </summary>
    /// <param name="logContent"></param>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogErrorF(string format, params object[] objects) {
      string logContent = string.Format(format, objects);

      LogInternal(logContent, null, 2, LogType.Error);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogErrorChannelF(string group, string format, params object[] objects) {
      string logContent = string.Format(format, objects);

      LogInternal(logContent, group, 2, LogType.Error);
    }

    /// <summary>
    /// Logs the string in plain text at the application warning level, no decoration or coloration is applied.
    /// </summary>
    /// <param name="logContent"></param>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogWarning(string logContent) {
      LogInternal(logContent, null, 2, LogType.Warning);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogWarningChannel(string group, string logContent) {
      LogInternal(logContent, group, 2, LogType.Warning);
    }

    /// <summary>
    /// Logs the string in plain text at the application warning level, no decoration or coloration is applied.
    /// </summary>
    /// <param name="logContent"></param>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogWarningF(string format, params object[] objects) {
      string logContent = string.Format(format, objects);
      LogInternal(logContent, null, 2, LogType.Warning);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void LogWarningChannelF(string group, string format, params object[] objects) {
      string logContent = string.Format(format, objects);

      LogInternal(logContent, group, 2, LogType.Warning);
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void Assert(bool condition) {
      if (!condition) {
        LogInternal("Assertion Failed", null, 2, LogType.Error);
      }
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void Assert(bool condition, string logContent) {
      if (!condition) {
        LogInternal(logContent, null, 2, LogType.Error);
      }
    }

    /// <summary>
    /// The message is formatted only when the condition fails, so passing checks cost no
    /// formatting.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void AssertF(bool condition, string format, params object[] objects) {
      if (!condition) {
        string logContent = string.Format(format, objects);
        LogInternal(logContent, null, 2, LogType.Error);
      }
    }

    /// <summary>
    /// Same pattern as Assert but at warning level, which still bypasses the group filter because
    /// only LogType.Log is filtered.
    /// </summary>
    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void Warn(bool condition) {
      if (!condition) {
        LogInternal("Assertion Failed", null, 2, LogType.Warning);
      }
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void Warn(bool condition, string logContent) {
      if (!condition) {
        LogInternal(logContent, null, 2, LogType.Warning);
      }
    }

    [System.Diagnostics.Conditional("ENABLE_DEBUG_LOG")]
    public static void WarnF(bool condition, string format, params object[] objects) {
      if (!condition) {
        string logContent = string.Format(format, objects);
        LogInternal(logContent, null, 2, LogType.Warning);
      }
    }

    public static void InitialiseNetworkLogging() {
      if (m_enableNetworkLogging == false) {
        return;
      }

      const int minPort = 8101;
      const int maxPort = 8111;

      bool listeningForConnection = false;

      // Tries ports 8101 through 8111 in order, eleven in all; a port that cannot be bound throws
      // from Start, and the catch moves on to the next.
      for (int i = minPort; i <= maxPort; ++i) {
        try {
          m_listener = new TcpListener(new IPEndPoint(System.Net.IPAddress.Any, i));
          m_listener.Start();
          listeningForConnection = true;
          break;
        } catch {
          continue;
        }
      }

      // Only after a bind succeeds are the accept loop and the multicast sender used by Broadcast
      // set up.
      if (listeningForConnection) {
        m_listener.BeginAcceptSocket(OnAccept, null);

        m_broadcastClient = new UdpClient();
        IPAddress address = IPAddress.Parse("225.0.0.222");
        m_broadcastClient.JoinMulticastGroup(address);
        // Announcements go to port 8085 of the multicast group joined above.
        m_broadcastEndpoint = new IPEndPoint(address, 8085);
      } else {
        // Failed to bind a port.
      }
    }

    /// <summary>
    /// Closes the multicast sender, then every viewer socket, then stops the listener; it expects
    /// InitialiseNetworkLogging to have set these fields up.
    /// </summary>
    public static void ShutdownNetworkLogging() {
      if (m_enableNetworkLogging == false) {
        return;
      }

      m_broadcastClient.Close();

      for (int i = 0; i < m_connectedClients.Count; ++i) {
        m_connectedClients[i].Close();
      }

      m_listener.Stop();
    }

    /// <summary>
    /// Announces this machine so viewers can find the TCP port; DebugLogBehaviour calls it about
    /// every three seconds.
    /// </summary>
    public static void Broadcast() {
      if (m_enableNetworkLogging == false) {
        return;
      }

      if (m_listener != null) {
        IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
        IPAddress ipv4Address = null;

        // Find the first addressable ipv4 address.
        for (int i = 0; i < hostEntry.AddressList.Length; ++i) {
          // If no address is IPv4, the loop leaves the last listed address in ipv4Address.
          ipv4Address = hostEntry.AddressList[i];

          if (ipv4Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
            break;
          }
        }

        // Use the Steam username if available, otherwise logged in user.
        string username = SteamModule.GetLoggedInUserName();

        if (string.IsNullOrEmpty(username)) {
          username = System.Environment.UserName;
        } else {
          username = "steam:" + username;
        }

        IPEndPoint endPoint = m_listener.LocalEndpoint as IPEndPoint;
        string broadcastString = username + '^' + ipv4Address.ToString() + '^' + endPoint.Port;

        Byte[] broadcastBuffer = Encoding.UTF8.GetBytes(broadcastString);

        m_broadcastClient.Send(broadcastBuffer, broadcastBuffer.Length, m_broadcastEndpoint);
      }
    }

    /// <summary>
    /// Runs when an async accept completes; issuing the next BeginAcceptSocket after storing the
    /// socket lets further viewers connect.
    /// </summary>
    private static void OnAccept(IAsyncResult ar) {
      Socket incomingClient = m_listener.EndAcceptSocket(ar);
      m_connectedClients.Add(incomingClient);
      m_listener.BeginAcceptSocket(OnAccept, null);
    }

    /// <summary>
    /// Frames each message as &lt;&lt;&lt;time^^name^^colour^^text&gt;&gt;&gt; so a viewer can
    /// split the TCP stream on the markers and the ^^ separators.
    /// </summary>
    private static void NetworkLog(string message, DebugEntryManager.Entry groupEntry) {
      if (m_enableNetworkLogging == false) {
        return;
      }

      // Capacity is the message plus 64 characters for markers, time and colour; the builder grows
      // if that is short.
      StringBuilder sb = new StringBuilder(message.Length + 64);

      sb.Append("<<<");

      sb.Append(UiCommon.TimeFormatter.ForceGetUTCTime().ToString("HH:mm:ss"));

      sb.Append("^^");

      // The name slot stays empty unless the entry has a parent with a non-empty full name.
      if (groupEntry.Parent != null && !string.IsNullOrEmpty(groupEntry.Parent.FullName)) {
        sb.Append(groupEntry.Name);
      }

      sb.Append("^^");

      sb.Append(groupEntry.GetHexadecimalDesaturatedColor());

      sb.Append("^^");
      sb.Append(message);
      sb.Append(">>>");

      Byte[] messageBuffer = Encoding.UTF8.GetBytes(sb.ToString());

      // Send to all connected clients
      for (int i = 0; i < m_connectedClients.Count; ++i) {
        if (m_connectedClients[i].Connected) {
          // Sends are asynchronous, and each passes its socket as state so OnSendComplete knows
          // which viewer to drop; sockets reporting not connected are skipped but stay in the
          // list.
          m_connectedClients[i].BeginSend(messageBuffer, 0, messageBuffer.Length, SocketFlags.None, OnSendComplete, m_connectedClients[i]);
        }
      }
    }

    private static void OnSendComplete(IAsyncResult ar) {
      Socket s = ar.AsyncState as Socket;

      // Check the message was sent fully
      try {
        // EndSend throwing, or reporting zero bytes, marks the viewer as dead and disconnects it.
        int bytesSent = s.EndSend(ar);

        if (bytesSent == 0) {
          throw new Exception("0 bytes sent to network log client");
        }
      } catch (Exception) {
        DisconnectClient(s);
      }
    }

    private static void DisconnectClient(Socket s) {
      // Removing before closing means NetworkLog stops targeting the socket even if Close throws.
      m_connectedClients.Remove(s);

      try {
        s.Close();
      } catch {
        // Throws an exception if dispose is called twice.
      }
    }
  }
}
