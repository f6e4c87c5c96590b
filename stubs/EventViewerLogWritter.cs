// Stand-in for the writer to the Windows event log, which these machines do not have:
// it writes each error, with its journal and source, to standard error.
using System;

namespace EventLogWritter
{
    public sealed class EventViewerLogWritter
    {
        private readonly string _sourceName;
        private readonly string _journalName;

        public EventViewerLogWritter(string sourceName, string journalName)
        {
            _sourceName = sourceName;
            _journalName = journalName;
        }

        public void WriteError(string message)
        {
            Console.Error.WriteLine($"{_journalName}/{_sourceName} ERROR {message}");
        }
    }
}
