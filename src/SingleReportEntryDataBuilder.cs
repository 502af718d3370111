/*
 * Builds step parameters for a TestStand result with one measurement, adding a single dictionary
 * read from the result itself after the base AdditionalResults entry. StepDataBuilder.Build uses
 * it when MultipleReportEntryDataBuilder throws a COMException.
 */
using System.Collections.Generic;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    class SingleReportEntryDataBuilder : ReportEntryDataBuilder
    {
        protected override List<Dictionary<string, string>> BuildParameters(PropertyObject result)
        {
            var dictionaryParameters = base.BuildParameters(result);

            // String is tried first and Numeric only when that is null or empty. A numeric step
            // holding 3.5 therefore yields "3.5", formatted in the current culture.
            var measurementString = GetTestStandValueByKeyAsString(result, "String");
            if (string.IsNullOrEmpty(measurementString))
            {
                measurementString = GetTestStandValueByKeyAsString(result, "Numeric");
            }

            var lowLimitString = GetTestStandValueByKeyAsString(result, "Limits.Low");
            if (string.IsNullOrEmpty(lowLimitString))
            {
                lowLimitString = GetTestStandValueByKeyAsString(result, "Limits.String");
            }

            // Unlike the other fields, the step name and status use GetValString directly, so a
            // COMException from them propagates out of StepDataBuilder.Build.
            var measurementParameter = new Dictionary<string, string>
            {
                {"name", result.GetValString("TS.StepName", PropertyOptions.PropOption_NoOptions)},
                {"status", result.GetValString("Status", PropertyOptions.PropOption_NoOptions)},
                {"measurement", measurementString},
                {"units", GetTestStandValueByKeyAsString(result, "Units")},
                {"nominalValue", GetTestStandValueByKeyAsString(result, "Limits.Nominal")},
                {"lowLimit", lowLimitString},
                {"highLimit", GetTestStandValueByKeyAsString(result, "Limits.High")},
                {"comparisonType", GetTestStandValueByKeyAsString(result, "Comp")}
            };
            
            dictionaryParameters.Add(measurementParameter);

            return dictionaryParameters;
        }
    }
}
