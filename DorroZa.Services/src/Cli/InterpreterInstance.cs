using System;
using DorroZa.Cli;

namespace DorroZa.Services.Cli
{
    /// <summary>
    /// The interpreter instance data.
    /// </summary>    
    public class InterpreterInstance
    {
        /// <summary>
        /// Gets or sets the interpreter.
        /// </summary>
        public IInterpreter Interpreter { get; set; }


        /// <summary>
        /// Gets or sets the last access time UTC.
        /// </summary>
        public DateTime LastAccessTimeUtc { get; set; }
    }
}
