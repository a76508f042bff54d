/*
 * Exception type for card reader failures; the message constructor always sets ErrorCode to 10086,
 * and the serialization constructor passes info only to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace CardReader
{
    [Serializable]
    public class CardException : Exception
    {
        public int ErrorCode { get; set; }

        public CardException(string errorMessage, Exception innerException = null)
            : base(errorMessage, innerException)
        {
            this.ErrorCode = 10086;
        }

        protected CardException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
