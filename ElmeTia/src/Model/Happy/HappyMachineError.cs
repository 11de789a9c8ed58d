/*
 * Failure kinds for Happy machines; declaration order fixes their int values.
 */
namespace ElmeTia.Model.Happy
{
    public enum HappyMachineError
    {
        Busy,
        NotFound,
        CommunicationFailed
    }
}
