/*
 * Carries an optional text and an optional camera instruction list; either may be null.
 */
using System;
using System.Collections.Generic;
using ObriVia.Common.Marshals;
using JetBrains.Annotations;

namespace ObriVia.Common.Messages
{
    /// <summary>
    /// Deriving from MarshalByRefObject means remoting passes it by reference despite the
    /// Serializable mark.
    /// </summary>
    [Serializable]
    public class TestMessage : MarshalByRefObject
    {
        [CanBeNull] public string Message { get; set; }
        [CanBeNull] public List<CameraInstruction> CameraInstructions { get; set; }

        public TestMessage([CanBeNull] string message, [CanBeNull] List<CameraInstruction> cameraInstructions)
        {
            Message = message;
            CameraInstructions = cameraInstructions;
        }
    }
}
