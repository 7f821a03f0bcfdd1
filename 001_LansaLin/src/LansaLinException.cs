/*
 * Wraps one LANSALIN_ERROR_CODE in an exception whose text gives the code's name, an optional
 * extra line from GetMoreStr, and then the usual exception details.
 */
namespace LansaLin
{
    class LansaLinException : System.Exception
    {
        public readonly LANSALIN_ERROR_CODE ErrorCode;
        public LansaLinException(LANSALIN_ERROR_CODE ErrorCode)
        {
            // Zero and status codes are refused: the constructor throws a fresh exception carrying
            // NOT_FOR_EXCEPTION instead.
            if ((ErrorCode == 0) || (ErrorCode.IsStatus()))
            {
                throw new LansaLinException(LANSALIN_ERROR_CODE.NOT_FOR_EXCEPTION);
            }

            this.ErrorCode = ErrorCode;
        }

        public override string ToString()
        {
            string str = this.GetType().FullName + " - \"" + ErrorCode.Enum2String() + "\"\r\n";
            string strMore = GetMoreStr();
            if (strMore != null)
            {
                str += strMore + "\r\n";
            }
            return str + base.ToString();
        }

        protected virtual string GetMoreStr()
        {
            return null;
        }
    }
}
