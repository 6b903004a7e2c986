/*
 * Runs the library end to end from the console. It first registers a trace service instance and a
 * status service type with TypeManager, then reads the record and general settings and turns the
 * record's schema locations into update URIs for SchemaManager. After CheckForUpdates, the
 * compiled SchemaSet feeds TemplateDocumentBuilder. The resulting template is needed to print it,
 * to open the file named by the first argument or create an empty document, and to search that
 * document with the second argument. Services are registered before the schema check because the
 * check reports its progress through the status service, and the template has to exist before any
 * document.
 */
using System;
using System.Linq;
using Lorvivo.XmlDataEntry.Configuration;
using Lorvivo.XmlDataEntry.Framework.Services;
using Lorvivo.XmlDataEntry.Schema;
using Lorvivo.XmlDataEntry.TemplateModel;
using Lorvivo.XmlDataEntry.UserDocumentModel;

namespace Lorvivo.XmlDataEntry.Example
{
    /// <summary>
    /// Calls the library as a caller does: registers its services, reads App.config, brings the
    /// schemas up to date, builds the template, opens or creates a document and searches it.
    /// Arguments: [document.xml [search text]].
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            TraceService traceService = new TraceService();
            // The trace service is registered as an instance so Main can dispose it at the end.
            // The status service is registered by type, so TypeManager creates it on first request
            // and then reuses it, as the services tests show.
            TypeManager.Instance.RegisterProvider(typeof(ITraceService), traceService);
            TypeManager.Instance.RegisterProvider(typeof(IStatusNotifyService), typeof(ConsoleStatusNotifyService));

            RecordSection record = RecordSection.Settings;
            UIElement ui = GeneralSection.Settings.UI;
            Console.WriteLine($"Record {record.Code} (root {record.Root}); {ui.Branding}, search delay {ui.SearchAutoDelayMS} ms");

            SchemaManager schemaManager = new SchemaManager
            {
                RecordCode = record.Code,
                UpdateUris = record.SchemaLocations.Cast<SchemaLocation>().Select(l => new Uri(l.UpdateUri)).ToList()
            };
            // Contacts each update URI and refreshes the cached schemas. SchemaSet, SchemaStates
            // and LastSuccessfulConnection are only read after this call.
            schemaManager.CheckForUpdates();
            foreach (SchemaState state in schemaManager.SchemaStates)
            {
                // A null or empty connection result means the last contact worked, so it is
                // printed as OK.
                string result = string.IsNullOrEmpty(state.LastConnectionResult) ? "OK" : state.LastConnectionResult;
                Console.WriteLine($"Schema {state.SchemaUri}: last update {state.LastUpdate:u}; {result}");
            }
            Console.WriteLine($"Last successful connection: {schemaManager.LastSuccessfulConnection:u}");

            TemplateModelDocument template = new TemplateDocumentBuilder().BuildDocument(schemaManager.SchemaSet);
            Console.WriteLine("Template:");
            PrintTemplate(template, 1);

            // OpenUserDocument returns null when the file's root does not match the template,
            // which is why the null check below exists. With no arguments an empty document is
            // created from the template instead.
            UserDocument document = args.Length > 0
                ? UserDocument.OpenUserDocument(template, args[0])
                : UserDocument.CreateUserDocument(template);
            if (document == null)
            {
                Console.WriteLine($"{args[0]} is not a {template.Name} document");
            }
            else
            {
                Console.WriteLine("Document:");
                PrintDocument(document, 1);
                if (args.Length > 1)
                {
                    UserDocumentSearcher searcher = new UserDocumentSearcher();
                    searcher.Search(document, args[1]);
                    // Results reflects the query of the last Search call, so the count printed
                    // here belongs to args[1] alone.
                    Console.WriteLine($"Search \"{args[1]}\": {searcher.Results.Count} match(es)");
                    foreach (SearchResult match in searcher.Results)
                    {
                        Console.WriteLine($"  {match.Item.Parent.Label} / {match.Item.DisplayName} = {match.Item.Value}");
                    }
                }
            }

            // Disposed only after every library call, because those calls may trace through this
            // registered instance.
            traceService.Dispose();
        }

        private static void PrintTemplate(ITemplateModelItem item, int depth)
        {
            // The indent is two spaces per level, and depth starts at 1, so top-level items get
            // two spaces. MinOccurs and MaxOccurs print as decimals; for example, Person shows
            // 1..3.
            Console.WriteLine($"{new string(' ', depth * 2)}{item.DisplayName} [{item.GetType().Name}, {item.ItemType}, {item.MinOccurs}..{item.MaxOccurs}]");
            // SortedItems applies the child order from the item hints, so children print in
            // configured order rather than schema order.
            foreach (ITemplateModelItem child in item.SortedItems)
            {
                PrintTemplate(child, depth + 1);
            }
        }

        private static void PrintDocument(UserDocumentModelItem item, int depth)
        {
            // A null value prints nothing instead of a dangling " = ", so container items show
            // only their label.
            string value = item.Value == null ? string.Empty : $" = {item.Value}";
            string errors = string.Concat(item.Errors.Select(e => $" ! {e.Message}"));
            // TrimEnd drops trailing whitespace from the label so the validity bracket follows it
            // directly. Each error message is appended after a " ! " marker.
            Console.WriteLine($"{new string(' ', depth * 2)}{item.Label.TrimEnd()}{value} [{item.Validity}]{errors}");
            foreach (UserDocumentModelItem child in item.Items)
            {
                PrintDocument(child, depth + 1);
            }
        }
    }

    /// <summary>
    /// The status service this caller hands in: prints each status on the console.
    /// </summary>
    public class ConsoleStatusNotifyService : IStatusNotifyService
    {
        /// <summary>
        /// Prints each status as it arrives. UnBump, which the schema check calls after each
        /// source, is left empty, so finished statuses stay on screen.
        /// </summary>
        public void Bump(object sender, string status)
        {
            Console.WriteLine($"[status] {status}");
        }

        public void UnBump(object sender)
        {
        }
    }
}
