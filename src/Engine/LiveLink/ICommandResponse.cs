/*
 * Handles a web command and answers through a callback that takes a string and the
 * HttpListenerContext.
 */
using System;
using System.Net;

namespace Engine.LiveLink
{
    public interface ICommandResponse
    {
        void ProcessCommand(string command, string[] args, string postData, HttpListenerContext context, Action<string, HttpListenerContext> callback);
    }
}
