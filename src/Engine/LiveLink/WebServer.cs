using Engine.LiveLink;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace Engine.LiveLink
{
    #region WebServer
    public class WebServer
    {
       #region Variables

       /// <summary>
       /// Used only for POST requests without an Origin header; when null, such requests are
       /// answered with an empty response.
       /// </summary>
       private ICommandResponse m_commandInterface;
       private IWebServerOutputMessage m_messageInterface;

       private Thread m_runningThread;
       private HttpListener m_listener;

       /// <summary>
       /// The prefix is built from this value when the listener thread starts, so a new Port takes
       /// effect only on the next Run.
       /// </summary>
       private int m_serverPort = 8084;
       public int Port { get { return m_serverPort; } set { m_serverPort = value; } }

       #endregion // Variables

       public WebServer(ICommandResponse commandInterface, IWebServerOutputMessage messageInterface)
       {
            m_commandInterface = commandInterface;
            m_messageInterface = messageInterface;
       }

       #region server
        /// <summary>
        /// Restarts the server when it was never started or its listener has stopped listening.
        /// </summary>
        public void CheckIsAlive()
        {
            if (m_listener == null || !m_listener.IsListening)
            {
                Stop();
                Run();
            }
        }
       /// <summary>
       /// The thread only sets up the listener and arms the first accept, then ends; requests are
       /// handled on the listener's callback threads.
       /// </summary>
       public void Run()
       {
           if (m_runningThread != null)
           {
               m_runningThread.Abort();
           }

           m_runningThread = new Thread(RunThread);
           m_runningThread.IsBackground = true;
           m_runningThread.Start();
       }

       /// <summary>
       /// Errors while stopping are swallowed, and the thread reference is cleared either way, so a
       /// later Run starts fresh.
       /// </summary>
       public void Stop()
       {
           if (m_runningThread != null)
           {
               try
               {
                   if (m_listener.IsListening)
                   {
                       m_listener.Stop();
                   }

                   m_runningThread.Abort();
               }
               catch
               {
               }
               finally
               {
                   m_runningThread = null;
               }
           }
       }

       private void RunThread()
       {
           try
           {
               m_listener = new HttpListener();
               m_listener.Prefixes.Add("http://localhost:" + Port + "/");
               m_listener.Start();

               // The success message is sent only after the first accept is armed; a failure to
               // start or bind is reported instead through the catch below.
               Listen();

               if (m_messageInterface != null)
                  m_messageInterface.AddWebServerMessage("LiveLink: " + "Running on port " + Port);
           }
           catch (Exception ex)
           {
               if (m_messageInterface != null)
                  m_messageInterface.AddWebServerMessage("LiveLink: " + ex.Message);
           }
       }

       /// <summary>
       /// Only one accept is pending at a time, and the next one is armed in FinaliseProcessing, so
       /// requests are served one after another.
       /// </summary>
       private void Listen()
       {
           try
           {
               m_listener.BeginGetContext(OnGetContext, null);
           }
           catch (System.Net.HttpListenerException)
           {
           }
       }

       private void OnGetContext(IAsyncResult asyncResult)
       {
           HttpListenerContext context = m_listener.EndGetContext(asyncResult);

           ProcessConnectionThread(context);
       }

       private void ProcessConnectionThread(HttpListenerContext context)
       {
           // The URL is split on '?' and '&' before unescaping, so encoded separators stay inside
           // values; "/do%20it?a=1&b=x%20y" gives command "do it" and args "a=1", "b=x y". Without
           // a query, args stays null.
           string[] urlAndParams = context.Request.RawUrl.Split('?');
           string[] args = null;
           // Substring(1) drops the leading slash of the raw URL.
           urlAndParams[0] = UnityEngine.WWW.UnEscapeURL(urlAndParams[0].Substring(1));

           if (urlAndParams.Length > 1)
           {
               args = urlAndParams[1].Split('&');

               for (int i = 0; i < args.Length; i++)
               {
                   args[i] = UnityEngine.WWW.UnEscapeURL(args[i]);
               }
           }

           // A browser names the web page that sends a request in its Origin header; the tools
           // that post commands send none, and no web page may run them.
           if (context.Request.HttpMethod == "POST" && context.Request.Headers["Origin"] == null)
           {
               // The whole body is read as text before the command is queued.
               string postData = new StreamReader(context.Request.InputStream).ReadToEnd();

               //Queue up the command to process
               if (m_commandInterface != null)
                   m_commandInterface.ProcessCommand(urlAndParams[0], args, postData, context, FinaliseProcessing);
               else
                   FinaliseProcessing(null, context);
           }
           else
           {
               // Requests that are not POST, or that carry an Origin header, get an empty
               // response, but listening is still re-armed.
               FinaliseProcessing(null, context);
           }
       }

       /// <summary>
       /// The command handler calls this when its result is ready; a null or empty response closes
       /// the reply with no body.
       /// </summary>
       private void FinaliseProcessing(String response, HttpListenerContext context)
       {
           if (!String.IsNullOrEmpty(response))
           {
               try
               {
                   Byte[] responseBytes = System.Text.Encoding.UTF8.GetBytes(response);
                   // Write and Close errors, such as a client that has disconnected, are swallowed
                   // so that Listen below is still reached.
                   context.Response.OutputStream.Write(responseBytes, 0, responseBytes.Length);
               }
               catch
               {
               }
           }

           try
           {
               context.Response.Close();
           }
           catch
           {
           }

           // If this is never reached, for example when a command never calls back, no further
           // requests are accepted.
           Listen();
       }
       #endregion // server
    }
    #endregion // WebServer
}
