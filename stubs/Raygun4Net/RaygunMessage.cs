// Stand-in for Mindscape.Raygun4Net's message types: the report that RaygunClient sends, built by RaygunMessageBuilder.
using System;
using System.Collections.Generic;

namespace Mindscape.Raygun4Net
{
    /// <summary>
    /// Fields sit directly on this stub's message; Raygun4Net nests them under a Details property.
    /// </summary>
    public class RaygunMessage
    {
        public DateTime OccurredOn { get; set; }
        public string MachineName { get; set; }
        public RaygunIdentifierMessage User { get; set; }
        public RaygunErrorMessage Error { get; set; }
        public Dictionary<string, string> Environment { get; set; }
        public Dictionary<string, string> Client { get; set; }
        public string[] Tags { get; set; }
    }

    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; set; }
    }

    public class RaygunErrorMessage
    {
        public string ClassName { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public RaygunErrorMessage InnerError { get; set; }
    }
}

namespace Mindscape.Raygun4Net.AspNetCore
{
    public class RaygunSettings
    {
    }
}
