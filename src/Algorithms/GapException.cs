/*
 * Exception carrying a fixed message that the system contains a gap.
 */
using System;

namespace TalbeTra.Modules.Algorithms
{
    class GapException : Exception
    {
        public GapException() : base("В системе есть разрыв!")
        {
        }
    }
}
