/*
 * Holds one shared Computer instance for the whole program to use.
 */
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Devices;

namespace addpath.My
{
    [StandardModule]
    internal sealed class MyProject
    {
        /// <summary>
        /// Created once when the type initializes; readonly stops reassignment.
        /// </summary>
        public static readonly Computer Computer = new Computer();
    }
}
