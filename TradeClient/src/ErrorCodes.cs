namespace TradeClient
{
    /// <summary>
    /// Error code extensions to enum type
    /// </summary>
    public static class ErrorExtension
    {
        /// <summary>
        /// Extension to allow testing the result of an ope
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool IsSuccess(this ErrorCodes err)
        {
            // Codes of zero or above count as success, and negative ones as errors.
            return ((int)err >= 0);
        }

        /// <summary>
        /// Extension to allow testing the result of an ope
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        public static bool IsError(this ErrorCodes err)
        {
            return ((int)err < 0);
        }
    }

    /// <summary>
    /// Class implementation that +is like+ the ErrorCodes enum type - used for
    /// destipline only.
    /// </summary>
    public struct ErrorCodesExt
    {
        /// <summary>
        /// The wrapper has no checks of its own, so any int can be cast in through the explicit
        /// operator.
        /// </summary>
        ErrorCodes Code;

        private ErrorCodesExt(int v)
        {
            Code = (ErrorCodes)v;
        }

        private ErrorCodesExt(ErrorCodes v)
        {
            Code = v;
        }

        public static implicit operator ErrorCodes(ErrorCodesExt err)
        {
            return err.Code;
        }

        public static implicit operator ErrorCodesExt(ErrorCodes code)
        {
            return new ErrorCodesExt(code);
        }

        public static explicit operator int(ErrorCodesExt err)
        {
            return (int)err.Code;
        }

        public static explicit operator ErrorCodesExt(int code)
        {
            return new ErrorCodesExt(code);
        }

        public static bool operator ==(ErrorCodesExt v1, ErrorCodesExt v2)
        {
            return v1.Code == v2.Code;
        }

        public static bool operator !=(ErrorCodesExt v1, ErrorCodesExt v2)
        {
            return v1.Code != v2.Code;
        }

        public bool IsSuccess()
        {
            return ((int)Code >= 0);
        }

        public bool IsError()
        {
            return ((int)Code < 0);
        }

        public override bool Equals(object o)
        {
            if (o is ErrorCodesExt)
            {
                ErrorCodesExt err = (ErrorCodesExt)o;
                return Code == err.Code;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash is the code value, which fits Equals since both compare Code only.
            return (int)Code;
        }

        public override string ToString()
        {
            return Code.ToString();
        }
    }
}
