// Stand-in for the bus library's tag messages: tag objects, tag creation, value updates and queries.
using System;
using System.Collections.Generic;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects
{
    public enum DataType
    {
        String
    }

    public enum RetentionType
    {
        Grooming
    }

    public class Tag
    {
        public string Path { get; set; }
        public DataType Type { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public List<string> Keywords { get; set; }
        public bool CollectAggregates { get; set; }
        public RetentionType RetentionType { get; set; }
    }

    public class TypedValue
    {
        public string String { get; set; }
    }

    public class TimestampedValue
    {
        public DateTime Timestamp { get; set; }
        public TypedValue Value { get; set; }
    }

    /// <summary>
    /// New values for the tag at a path, oldest first.
    /// </summary>
    public class Update
    {
        public string Path { get; set; }
        public List<TimestampedValue> Updates { get; set; }
    }
}

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages.Routed
{
    public class TagInfoCreateTagRoutedMessage : GenericMessage
    {
        public TagInfoCreateTagRoutedMessage(Tag tag)
        {
            Tag = tag;
        }

        public Tag Tag { get; }
    }
}

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages
{
    public class TagUpdateValuesRoutedMessage : GenericMessage
    {
        public TagUpdateValuesRoutedMessage(List<Update> updates)
        {
            Updates = updates;
        }

        public List<Update> Updates { get; }
    }
}

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages
{
    /// <summary>
    /// Asks for the tags that have all the keywords and, where given, one of the paths and all the
    /// properties; skip and take page the answer (take 0: all).
    /// </summary>
    public class TagInfoQueryTagsRequest : GenericMessage
    {
        public TagInfoQueryTagsRequest(List<string> paths, Dictionary<string, string> properties, List<string> keywords, int skip, int take, bool allowStale)
        {
            Paths = paths;
            Properties = properties;
            Keywords = keywords;
            Skip = skip;
            Take = take;
            AllowStale = allowStale;
        }

        public List<string> Paths { get; }
        public Dictionary<string, string> Properties { get; }
        public List<string> Keywords { get; }
        public int Skip { get; }
        public int Take { get; }
        public bool AllowStale { get; }
    }

    public class TagInfoQueryTagsResponse : GenericMessage
    {
        public List<Tag> Tags { get; set; }
    }

    public static class SkylineMessageLibraryTagInfoMessagesMessageExtensions
    {
        public static TagInfoQueryTagsResponse ToTagInfoQueryTagsResponse(this GenericMessage message) => message as TagInfoQueryTagsResponse;
    }
}
