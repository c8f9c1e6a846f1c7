/*
 * Exit codes for the client process: 0 means success, 1 to 34 each name a specific failing step
 * such as credentials, initialization, leasing, borrowing or session handling, and 1000 covers
 * anything unclassified.
 */
namespace Quabevia.Licensing.Client
{
    public enum ExitCode
    {
         /// <summary>
         /// Every value is written out, so adding or reordering members never shifts the numbers
         /// that callers already check.
         /// </summary>
         Success = 0,
         InvalidArguments = 1,
         InvalidCredentials = 2,
         OrgIdMissing = 3,
         PaclDownloadFailed = 4,
         ContextInitializationFailed = 5,

         ReplicationServiceInitializationFailed = 6,
         OrchestratorInitializationFailed = 7,
         FloatingServiceInitializationFailed = 8,
         PackageServiceInitializationFailed = 9,

         AccessTokenInitializationFailed = 10,
         MultiClientPipeServerStartFailed = 11,

         GenerateLicenseActivationFailed = 12,
         SyncEntitlementsFailed = 13,
         NoValidEntitlementFound = 14,
         UpdateLicenseFailed = 15,

         GetSeatsFailed = 16,
         SeatsUpdateFailed = 17,
         GetEntitlementsFailed = 18,
         AcquireLicenseFailed = 19,
         RenewLeaseFailed = 20,

         ReturnLeaseFailed = 21,
         LicenseBorrowNotSupported = 22,
         LicenseBorrowFailed = 23,
         InvalidUserInput = 24,
         MachineContextNotRegistered = 25,

         UlfActivationFailed = 26,
         UlfUpdateFailed = 27,
         UlfReturnFailed = 28,
         ActivateSessionFailed = 29,
         DestroySessionFailed = 30,

         PaclFileNotFound = 31,
         LicenseBorrowNotAllowed = 32,
         ParsingError = 33,
         InstanceAlreadyRunning = 34,
         
         /// <summary>
         /// The gap from 34 to 1000 leaves room for new specific codes below this value.
         /// </summary>
         UnknownError = 1000
    }
}
