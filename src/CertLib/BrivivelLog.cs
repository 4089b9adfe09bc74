namespace CertLib
{
    /// <summary>
    /// The event log of the library: the ids that the tasks end with.
    /// </summary>
    public static class BrivivelLog
    {
        public enum EventId
        {
            Success,
            Exception,
            User_Enablement_Error,
            Missing_Group_Policy_Error,
            Missing_RA_Certificate_Error,
            User_Certificate_Enrollment_Error,
            Machine_Certificate_Enrollment_Error,
            DALib_Enrollement_Error
        }
    }
}
