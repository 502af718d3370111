/*
 * Sends tag messages over the message bus through the service inherited from AmqpApiBase, under
 * the client name given to the base constructor. Creating a tag and updating tag values publish
 * routed messages without waiting for a reply, while a tag query blocks until its response arrives
 * and returns the tags it carries.
 */
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.MessageBus.AmqpApi;
using NationalInstruments.Skyline.SkylineMessageLibrary;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages;
using NationalInstruments.Skyline.SkylineUtilities.TraceLogging;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages.Routed;


namespace NationalInstruments.Skyline.TestMonitorClient
{
    internal class TagIngestionAmqpApi : AmqpApiBase
    {

        public TagIngestionAmqpApi() : base("TestStand Status Tag Client")
        {

        }

        public void CreateTag(Tag tag)
        {
            Service.PublishRoutedMessage(new TagInfoCreateTagRoutedMessage(tag), true);
        }

        public void UpdateTags(List<Update> updates)
        {
            Service.PublishRoutedMessage(new TagUpdateValuesRoutedMessage(updates), true);
        }

        /// <summary>
        /// All filters default to null, and skip and take default to zero; the defaults go into the
        /// query request unchanged.
        /// </summary>
        public List<Tag> QueryTagsSynchronous(List<string> paths = null, Dictionary<string, string> properties = null, List<string> keywords = null, int skip = 0, int take = 0, bool allowStale = false)
        {
            var query = new TagInfoQueryTagsRequest(paths, properties, keywords, skip, take, allowStale);
            var responseMessage = Service.PublishSynchronousMessage(query);
            var response = responseMessage.ToTagInfoQueryTagsResponse();

            // A missing reply or an errored reply gives null rather than an empty list, so callers
            // must check the result for null before using it.
            if (response != null && !response.HasError)
            {
                return response.Tags;
            }

            return null;
        }
    }
}
