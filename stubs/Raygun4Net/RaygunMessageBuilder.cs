// Stand-in for Mindscape.Raygun4Net's RaygunMessageBuilder: fills a RaygunMessage from what it is given and from this machine.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Mindscape.Raygun4Net.AspNetCore;

namespace Mindscape.Raygun4Net
{
    public class RaygunMessageBuilder
    {
        private readonly RaygunMessage _message = new RaygunMessage();

        /// <summary>
        /// Ignores the settings it is given and returns an empty builder; Raygun4Net's builder
        /// takes its options from them.
        /// </summary>
        public static RaygunMessageBuilder New(RaygunSettings settings)
        {
            return new RaygunMessageBuilder();
        }

        public RaygunMessageBuilder SetMachineName(string machineName)
        {
            _message.MachineName = machineName;
            return this;
        }

        public RaygunMessageBuilder SetUser(RaygunIdentifierMessage user)
        {
            _message.User = user;
            return this;
        }

        public RaygunMessageBuilder SetExceptionDetails(Exception exception)
        {
            _message.Error = ErrorOf(exception);
            return this;
        }

        /// <summary>
        /// Keeps the stack trace as one string, where Raygun4Net splits it into an array of frame
        /// entries.
        /// </summary>
        private static RaygunErrorMessage ErrorOf(Exception e)
        {
            if (e == null)
            {
                return null;
            }
            return new RaygunErrorMessage
            {
                ClassName = e.GetType().FullName,
                Message = e.Message,
                StackTrace = e.StackTrace,
                InnerError = ErrorOf(e.InnerException)
            };
        }

        public RaygunMessageBuilder SetEnvironmentDetails()
        {
            _message.Environment = new Dictionary<string, string>
            {
                ["OSVersion"] = RuntimeInformation.OSDescription,
                ["Architecture"] = RuntimeInformation.OSArchitecture.ToString(),
                ["ProcessorCount"] = Environment.ProcessorCount.ToString(),
                ["Runtime"] = RuntimeInformation.FrameworkDescription
            };
            return this;
        }

        public RaygunMessageBuilder SetClientDetails()
        {
            var name = typeof(RaygunClient).Assembly.GetName();
            _message.Client = new Dictionary<string, string> { ["Name"] = name.Name, ["Version"] = name.Version.ToString() };
            return this;
        }

        public RaygunMessageBuilder SetTags(string[] tags)
        {
            _message.Tags = tags;
            return this;
        }

        public RaygunMessage Build()
        {
            _message.OccurredOn = DateTime.UtcNow;
            return _message;
        }
    }
}
