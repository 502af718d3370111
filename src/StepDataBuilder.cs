/*
 * Converts a TestStand step result into a StepData holding its report text and a list of parameter
 * dictionaries. Build first tries the multi-measurement builder and, on a COMException, retries
 * with the single-measurement one. Subclasses chain BuildParameters so that the AdditionalResults
 * entry precedes the measurement entries.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NationalInstruments.Skyline.SkylineMessageLibrary.TestMonitorMessages;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    abstract class StepDataBuilder
    {
        protected abstract List<Dictionary<string, string>> BuildParameters(PropertyObject result);

        public static StepData Build(PropertyObject result)
        {
            try
            {
                var builder = new MultipleReportEntryDataBuilder();
                return builder.BuildStepData(result);
            }
            catch (COMException)
            {
                var builder = new SingleReportEntryDataBuilder();
                return builder.BuildStepData(result);
            }
        }

        /// <summary>
        /// Report text is read before the parameters, and when the multi-measurement path fails the
        /// fallback builder reads both again.
        /// </summary>
        protected StepData BuildStepData(PropertyObject result)
        {
            return new StepData
            {
                Text = GetReportText(result),
                Parameters = BuildParameters(result)
            };
        }

        /// <summary>
        /// Tries the value as a string, then as a number formatted with the current culture, and
        /// returns null if both reads throw a COMException.
        /// </summary>
        protected string GetTestStandValueByKeyAsString(PropertyObject propertyObject, string lookupString)
        {
            try
            {
                return propertyObject.GetValString(lookupString, PropertyOptions.PropOption_NoOptions);
            }
            catch (COMException)
            {
                try
                {
                    return propertyObject.GetValNumber(lookupString, PropertyOptions.PropOption_NoOptions).ToString();
                }
                catch (COMException)
                {
                    return null;
                }
            }
        }

        private string GetReportText(PropertyObject result)
        {
            var reportTextString = GetTestStandValueByKeyAsString(result, "ReportText");
            // Empty report text is stored as null, so missing and empty text end up the same.
            if (string.IsNullOrEmpty(reportTextString))
            {
                reportTextString = null;
            }
            return reportTextString;
        }
    }
}
