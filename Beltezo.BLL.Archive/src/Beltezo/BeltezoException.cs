using System;

namespace Beltezo
{
    /// <summary>A business rule failure whose message is meant for the user.</summary>
    public class BeltezoException : Exception
    {
        public BeltezoException(string message) : base(message)
        {
        }
    }
}
