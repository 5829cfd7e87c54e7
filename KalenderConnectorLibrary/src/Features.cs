/*
 * Declares feature numbers and the software id and name as constants.
 */
namespace KalenderConnectorLibrary
{
    public enum Features
    {
        General = 0,
        Display = 3,
    }

    public static class KalenderConnectorDefinitions
    {
        public const int SOFTWARE_ID = 5;
        public const string SOFTWARE_NAME = "KalenderConnector-License";
    }
}
