/*
 * Runs a web server that turns HTTP requests into game commands. ProcessCommand checks each name
 * against the handlers registered in Initialise: known ones are queued under a lock, and unknown
 * ones are answered at once with an HTML message. Update drains the queue, runs each handler, and
 * passes its string result, or an exception message, to that request's finalise action along with
 * its listener context.
 */
using System;
using Engine;
using UnityEngine;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Engine.LiveLink;


namespace Engine
{
    public class LiveLinkModule : GameModule, ICommandResponse, IWebServerOutputMessage
    {
        private WebServer m_server;

        private List<QueuedLiveLinkCommand> m_commandQueue = new List<QueuedLiveLinkCommand>();
        /// <summary>
        /// Maps a command name to a handler that takes the arguments and post data and returns the
        /// response text; ProcessCommand and Update both look commands up here.
        /// </summary>
        private Dictionary<string, Func<String[], String, String>> m_registeredActions = new Dictionary<string, Func<String[], String, String>>();

        public LiveLinkModule() : base()
        {

        }

        public override void Initialise()
        {
            m_server = new WebServer(this, this);
            m_server.Run();

            m_registeredActions.Add("ullset", LiveLinkCommand_Set.ProcessCommand);
            m_registeredActions.Add("console", LiveLinkCommand_Console.ProcessCommand);

            Engine.Console.RegisterConsoleCommandHandler("test", LiveLinkConsoleTest);
        }

        public override void OnGameManagerDestroy()
        {
            m_server.Stop();
        }

        public override void Update()
        {
            // ProcessCommand takes the same lock, so adding and draining never touch the list at
            // once.
            lock (m_commandQueue)
            {
                if (m_commandQueue.Count > 0)
                {
                    foreach (QueuedLiveLinkCommand command in m_commandQueue)
                    {
                        try
                        {
                            command.FinaliseAction(m_registeredActions[command.Command].Invoke(command.Arguments, command.PostData), command.Context);
                        }
                        catch (Exception ex)
                        {
                        	// A failing handler still answers its request, with the exception
                        	// message as the response.
                        	command.FinaliseAction(ex.Message, command.Context);
                        }
                    }
                }

                // The clear happens inside the lock after the loop, so each queued command runs
                // only once.
                m_commandQueue.Clear();
            }
        }

        public static string HTMLMessage(string message)
        {
            return "<html><head></head><body><h4>" + message + "</h4></body></html>";
        }

        #region ICommandResponse

        public void ProcessCommand(string command, string[] args, string postData, HttpListenerContext context, Action<string, HttpListenerContext> finaliseAction)
        {
            if (m_registeredActions.ContainsKey(command))
            {
                lock (m_commandQueue)
                {
                    // A null argument array is stored as an empty one, so handlers can iterate it
                    // without a null check.
                    m_commandQueue.Add(new QueuedLiveLinkCommand()
                                              {
                                                  Command = command,
                                                  Arguments = args != null ? args : new String[0],
                                                  PostData = postData,
                                                  Context = context,
                                                  FinaliseAction = finaliseAction
                                              });
                }
            }
            else
            {
                finaliseAction(HTMLMessage("Unknown command " + command), context);
            }
        }
        #endregion

        #region IWebServerOutputMessage

        public void AddWebServerMessage(string message)
        {
        }
        #endregion

        /// <summary>
        /// Lists each argument on its own line under a header; args a and b give the header line,
        /// then a, then b.
        /// </summary>
        public string LiveLinkConsoleTest(string[] args)
        {
            StringBuilder result = new StringBuilder("Console test. Args:" + Environment.NewLine);
            foreach(string arg in args)
            {
                result.AppendLine(arg);
            }

            return result.ToString();
        }
    }

    /// <summary>
    /// Carries everything Update needs to run a queued command and reply to the request it came
    /// from.
    /// </summary>
    public class QueuedLiveLinkCommand
    {
        public string Command;
        public string[] Arguments;
        public string PostData;
        public HttpListenerContext Context;
        public Action<string, HttpListenerContext> FinaliseAction;
    }
}
