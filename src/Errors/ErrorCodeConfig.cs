using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.Errors;

namespace NationalInstruments.Skyline.TestMonitorClient.Errors
{
    /// <summary>
    /// Defines numeric codes that correspond to specialized ErrorCode instances.
    /// Normally, users do not interact with the TestMonitorClient's ErrorCode instances, but 
    /// the numeric values are useful when TestStand only reports numeric error codes from 
    /// objects its loading through LoadModule.
    /// </summary>
    internal class NumericErrorCode
    {
        #region Properties

        /// <summary>
        /// Gets the numeric error code value.
        /// </summary>
        public int NumericCode { get; private set; }

        /// <summary>
        /// Gets the ErrorCode object corresponding to this instance.
        /// </summary>
        public ErrorCode ErrorCode { get; private set; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Instances come only from Register, so every instance is also in the static lookup table.
        /// </summary>
        private NumericErrorCode(ErrorCode errorCode, int numericCode)
        {
            NumericCode = numericCode;
            ErrorCode = errorCode;
        }
        #endregion Constructors

        #region Static Methods

        public static NumericErrorCode Register(String category, String name, int numeric, String message)
        {
            return Register(ErrorCode.Register(category, name, message), numeric);
        }

        public static NumericErrorCode Register(ErrorCode errorCode, int numeric)
        {
            var numericCode = new NumericErrorCode(errorCode, numeric);
            // Keyed by the ErrorCode's string form. Registering the same code twice throws from
            // Dictionary.Add, and that failure happens inside a static initializer.
            NumericCodes.Add(errorCode.ToString(), numericCode);
            return numericCode;
        }

        public static NumericErrorCode Lookup(string qualifiedName)
        {
            // Returns null for an unknown name instead of throwing.
            NumericCodes.TryGetValue(qualifiedName, out NumericErrorCode numericCode);
            return numericCode;
        }
        #endregion Static Methods

        #region Fields

        /// <summary>
        /// Declared after the static fields of TestMonitorClientErrorCodes. Those fields call
        /// Register, so this class's static initialization must finish first, and the separate
        /// class guarantees that.
        /// </summary>
        private static readonly Dictionary<String, NumericErrorCode> NumericCodes = new Dictionary<string, NumericErrorCode>();
        #endregion Fields
    }

    /// <summary>
    /// Defines static error codes that are specific to the TestMonitorClient
    /// </summary>
    internal static class TestMonitorClientErrorCodes
    {
        /// <summary>
        /// The TestMonitorClient was not configured because no SystemLink client configuration files are present.
        /// </summary>
        public static readonly NumericErrorCode SystemLinkNotConfigured = NumericErrorCode.Register("TestMonitorClient", "SystemLinkNotConfigured", -253650,
            "The SystemLink Client is improperly configured. Ensure the system is connected to a SystemLink Server.");

        /// <summary>
        /// The TestMonitorClient was not configured because no SystemLink Client is installed.
        /// </summary>
        public static readonly NumericErrorCode UnmanagedSystem = NumericErrorCode.Register("TestMonitorClient", "UnmanagedSystem", -253651,
            "Could not find a minion ID. Ensure that SystemLink Client is installed.");

        /// <summary>
        /// The TestMonitorClient was not configured because we could not connect to the SystemLink Client
        /// </summary>
        public static readonly NumericErrorCode NotConnected = NumericErrorCode.Register("TestMonitorClient", "NotConnected", -253652,
            "The system could not connect to the SystemLink Server. Verify that the system is connected to the SystemLink Server and retry the operation.");

        /// <summary>
        /// Provides a dictionary expression of the backwards compatibility mapping for Dispose and Shutdown calls to the TestMonitorClient.
        /// </summary>
        private static readonly Dictionary<ErrorCode, NumericErrorCode> SkylineClientErrorCorrespondence
            = new Dictionary<ErrorCode, NumericErrorCode>
        {
            { SkylineErrorCodes.NoSkylineConfigurations, SystemLinkNotConfigured },
            { SkylineErrorCodes.ConfigDirectoryNotFound, SystemLinkNotConfigured },
            { SkylineErrorCodes.DuplicateConfigurationId, SystemLinkNotConfigured },
            { SkylineErrorCodes.MultipleInitializations, SystemLinkNotConfigured },
            { SkylineErrorCodes.GenericError, NotConnected },
            { SkylineErrorCodes.EndOfStream, NotConnected },
        };

        /// <summary>
        /// Returns the error code that best corresponds to the specific MessageBus error code.
        /// </summary>
        /// <param name="errorCode">The MessageBus error code.</param>
        /// <returns>The numeric TestMonitorClient error code.</returns>
        public static NumericErrorCode LookupSkylineErrorCode(ErrorCode errorCode)
        {
            // Any MessageBus code not in the table gives null, so callers must handle an unmapped
            // error.
            SkylineClientErrorCorrespondence.TryGetValue(errorCode, out NumericErrorCode numericCode);
            return numericCode;
        }

    }
}
