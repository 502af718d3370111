// Stand-in for the tag service behind the bus: it keeps tags and their current values in memory,
// answers queries, prints a line for each change, and keeps Tags and Values for a run or a test
// to read.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagIngestionMessages;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages.Routed;
using NationalInstruments.Skyline.SkylineMessageLibrary.TagMessageObjects;

namespace NationalInstruments.Skyline.SkylineMessageLibrary.TagInfoMessages
{
    public class TagService : BusService
    {
        public TagService() : base("tags")
        {
        }

        /// <summary>
        /// Tags by path.
        /// </summary>
        public Dictionary<string, Tag> Tags { get; } = new Dictionary<string, Tag>();

        /// <summary>
        /// The current value of each tag that has one, by path.
        /// </summary>
        public Dictionary<string, TimestampedValue> Values { get; } = new Dictionary<string, TimestampedValue>();

        public override GenericMessage Handle(GenericMessage message, MessageService sender)
        {
            lock (Tags)
            {
                switch (message)
                {
                    case TagInfoCreateTagRoutedMessage create:
                        Print((Tags.ContainsKey(create.Tag.Path) ? "updated tag " : "created tag ") + create.Tag.Path);
                        Tags[create.Tag.Path] = create.Tag;
                        return null;
                    case TagUpdateValuesRoutedMessage update:
                        SetValues(update.Updates);
                        return null;
                    case TagInfoQueryTagsRequest query:
                        return new TagInfoQueryTagsResponse { Tags = Query(query) };
                    default:
                        return null;
                }
            }
        }

        private void SetValues(List<Update> updates)
        {
            foreach (var update in updates.Where(u => u.Updates != null && u.Updates.Count > 0))
            {
                if (!Tags.ContainsKey(update.Path))
                {
                    Print($"refused a value for {update.Path}: no such tag");
                    continue;
                }
                Values[update.Path] = update.Updates.Last();
                Print($"set {update.Path} to {Values[update.Path].Value?.String}");
            }
        }

        /// <summary>
        /// The tags that have every keyword asked for and, where given, one of the paths and every
        /// property.
        /// </summary>
        private List<Tag> Query(TagInfoQueryTagsRequest query)
        {
            var matches = Tags.Values.Where(tag =>
                (query.Paths == null || query.Paths.Count == 0 || query.Paths.Contains(tag.Path)) &&
                (query.Keywords ?? new List<string>()).All(keyword => tag.Keywords != null && tag.Keywords.Contains(keyword)) &&
                (query.Properties ?? new Dictionary<string, string>()).All(property =>
                    tag.Properties != null && tag.Properties.TryGetValue(property.Key, out var value) && value == property.Value))
                .Skip(query.Skip);
            return (query.Take > 0 ? matches.Take(query.Take) : matches).ToList();
        }
    }
}
