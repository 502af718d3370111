/*
 * Builds step parameters for a TestStand result that holds a Measurement array. The base class's
 * AdditionalResults entry comes first, followed by one dictionary per measurement with its name,
 * status, value, units, limits and comparison type. StepDataBuilder.Build tries this builder first
 * and falls back to SingleReportEntryDataBuilder when it throws a COMException.
 */
using System.Collections.Generic;
using NationalInstruments.TestStand.Interop.API;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    class MultipleReportEntryDataBuilder : ReportEntryDataBuilder
    {
        protected override List<Dictionary<string, string>> BuildParameters(PropertyObject result)
        {
            var dictionaryParameters = base.BuildParameters(result);

            var measurementParameters = new List<Dictionary<string, string>>();
            // A COMException from this lookup or from the element reads is not caught here. It
            // reaches StepDataBuilder.Build, which then rebuilds the step with the single-entry
            // builder.
            var measurements = result.GetPropertyObject("Measurement", PropertyOptions.PropOption_NoOptions);
            var measurementCount = measurements.GetNumElements();
            // An empty Measurement array adds nothing, leaving only the base entries.
            for (var i = 0; i < measurementCount; i++)
            {
                var measurement = measurements.GetPropertyObjectByOffset(i, PropertyOptions.PropOption_NoOptions);
                measurementParameters.Add(BuildParameterFromMeasurement(measurement));
            }

            dictionaryParameters.AddRange(measurementParameters);

            return dictionaryParameters;
        }


        private Dictionary<string, string> BuildParameterFromMeasurement(PropertyObject measurement)
        {
            // When the low limit is missing or empty, Limits.String is used instead, so lowLimit
            // still holds a value for steps that carry a string limit.
            var lowLimitString = GetTestStandValueByKeyAsString(measurement, "Limits.Low");
            if (string.IsNullOrEmpty(lowLimitString))
            {
                lowLimitString = GetTestStandValueByKeyAsString(measurement, "Limits.String");
            }

            var parameterData = new Dictionary<string, string>
            {
                {"name", measurement.Name},
                {"status", measurement.GetValString("Status", PropertyOptions.PropOption_NoOptions)},
                {"measurement", GetTestStandValueByKeyAsString(measurement, "Data")},
                {"units", GetTestStandValueByKeyAsString(measurement, "Units")},
                {"nominalValue", GetTestStandValueByKeyAsString(measurement, "Limits.Nominal")},
                {"lowLimit", lowLimitString},
                {"highLimit", GetTestStandValueByKeyAsString(measurement, "Limits.High")},
                {"comparisonType", GetTestStandValueByKeyAsString(measurement, "Comp")}
            };

            return parameterData;
        }
    }
}
