namespace Galtetec.Core.Models
{
    /// <summary>
    /// Reply of /verify/; result.token is the session token.
    /// </summary>
    public class VerificationModel
    {
        public string status { get; set; }
        public ProfileResult result { get; set; }
    }

    /// <summary>
    /// Body of /new_number/.
    /// </summary>
    public class NumberModel
    {
        public string number { get; set; }
        public string lang { get; set; }
    }
}
