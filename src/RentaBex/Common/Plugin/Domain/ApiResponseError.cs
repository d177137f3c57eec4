using TorsaNix.Web;

namespace RentaBex.Common.Plugin.Domain
{
    /// <summary>
    /// An error the REST API itself reports, identified by a code such as API004; the game shows the
    /// localised text "ASM_" + error_code.
    /// </summary>
    public class ApiResponseError : WebError
    {
        public string error_code;

        public override string ToString()
        {
            return "[" + status + "] " + error_code + " " + error;
        }
    }
}
