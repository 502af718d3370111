/*
 * Base parameter builder that turns a result's AdditionalResults container into one dictionary of
 * name-to-string entries, which the derived builders place ahead of their measurement entries.
 */
using System.Runtime.InteropServices;
using NationalInstruments.TestStand.Interop.API;
using System.Collections.Generic;

namespace NationalInstruments.Skyline.TestMonitorClient
{
    abstract class ReportEntryDataBuilder : StepDataBuilder
    {
        protected override List<Dictionary<string, string>> BuildParameters(PropertyObject result)
        {
            var additionalResultsList = new List<Dictionary<string, string>>();

            try
            {
                var additionalResultsDictionary = new Dictionary<string, string>();
                var additionalResultParameters = result.GetPropertyObject("AdditionalResults", PropertyOptions.PropOption_NoOptions);
                var containedInfoElements = additionalResultParameters.GetNumElements();

                // Each element is read as a string or, failing that, as a number, with the empty
                // lookup naming the element itself. Duplicate names keep the last value, and
                // unreadable values are stored as null.
                for (var i = 0; i < containedInfoElements; i++)
                {
                    var infoElement = additionalResultParameters.GetPropertyObjectByOffset(i, PropertyOptions.PropOption_NoOptions);
                    additionalResultsDictionary[infoElement.Name] = GetTestStandValueByKeyAsString(infoElement, string.Empty);
                }
                
                // The list holds this one dictionary, possibly empty, or nothing at all when the
                // lookups above throw a COMException.
                additionalResultsList.Add(additionalResultsDictionary);
            }
            catch (COMException)
            {
                //StepProperty doesn't exist
            }

            return additionalResultsList;
        }
    }
}
