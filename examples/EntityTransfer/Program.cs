// Example of the export/import library (006): fills the community stand-in with a few entities of
// each kind, exports them to an XML file, imports that file into an empty store (a new application
// domain) and prints what was exported and what came back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using EPiServer.Common;
using EPiServer.Common.Attributes;
using EPiServer.Common.Categories;
using EPiServer.Common.Queries;
using EPiServer.Common.Security;
using EPiServer.Common.Security.OpenID;
using EPiServer.Common.Tags;
using EPiServer.Community.Blog;
using EPiServer.Community.Club;
using EPiServer.Community.Club.Queries;
using EPiServer.Community.Poll;
using EPiServer.Community.Poll.Queries;
using EPiServer.EntityDataTransfer.Configuration;
using EPiServer.EntityDataTransfer.Transfer;
using CommunityAttribute = EPiServer.Common.Attributes.Attribute;

namespace EntityTransfer
{
    public static class Program
    {
        /// <summary>Every entity name that can be asked for; the rest come along with these.</summary>
        public static readonly string[] EntityNames = { "Attribute", "User", "Category", "PredefinedTag", "Club", "Blog", "Poll" };

        public static int Main(string[] args)
        {
            // The path defaults to community-export.xml and is made absolute here, so the work in
            // both new domains receives one fixed path.
            string file = System.IO.Path.GetFullPath(args.Length > 0 ? args[0] : "community-export.xml");
            Console.WriteLine("== Exported to " + file);
            // Export and import run in two separate domains, so the import starts from an empty
            // store rather than the one just filled. The first call finishes writing the file
            // before the second reads it.
            Console.Write(InNewDomain(null, file, FillExportAndDescribe));
            Console.WriteLine("== Imported from " + file + " into an empty store");
            Console.Write(InNewDomain(null, file, ImportAndDescribe));
            // Always returns 0; failures surface as exceptions instead.
            return 0;
        }

        public static void Export(string file, params string[] entityNames)
        {
            using (var context = new SerializerContext(EntityTransferConfiguration.Instance, new EntityWriter(file)))
            {
                context.Export(context.GetExportData(entityNames));
            }
        }

        public static void Import(string file)
        {
            using (var context = new DeserializerContext(EntityTransferConfiguration.Instance, new EntityReader(file)))
            {
                context.Import();
            }
        }

        /// <summary>Runs the work in a new application domain, where the community store starts empty, with
        /// the given configuration file (or this one's); the work reads "file" and leaves its text under "result".</summary>
        public static string InNewDomain(string configFile, string file, CrossAppDomainDelegate work)
        {
            // The new domain loads assemblies from this program's directory and, unless configFile
            // is given, reads this program's own configuration file.
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = configFile ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain("store", null, setup);
            try
            {
                // Static fields are per application domain, so the file path is passed through the
                // domain's data before DoCallBack, and the result comes back the same way.
                domain.SetData("file", file);
                domain.DoCallBack(work);
                // If the work never sets "result", GetData gives null, and that null is returned.
                return (string)domain.GetData("result");
            }
            finally
            {
                // Unloading in finally discards the domain and its store even when the work
                // throws, so each call starts empty.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the export domain, so filling, writing and describing all see the same
        /// in-memory store.
        /// </summary>
        public static void FillExportAndDescribe()
        {
            Fill();
            Export((string)AppDomain.CurrentDomain.GetData("file"), EntityNames);
            AppDomain.CurrentDomain.SetData("result", Describe());
        }

        /// <summary>
        /// Runs in a fresh domain, so only what the file holds is in the store when Describe runs;
        /// its text can be compared with the export's text line by line.
        /// </summary>
        public static void ImportAndDescribe()
        {
            Import((string)AppDomain.CurrentDomain.GetData("file"));
            AppDomain.CurrentDomain.SetData("result", Describe());
        }

        /// <summary>Adds attributes with choices, users with groups and OpenIDs, categories, a predefined tag,
        /// a club with news and messages, comments by each kind of author, a blog and polls.</summary>
        public static void Fill()
        {
            // Attributes are added first, because the club and entry below set values for them by
            // name: Interests on Club with string values, and Featured on Entry with a bool.
            var interests = AttributeHandler.Instance.AddAttribute(new CommunityAttribute("Interests", typeof(Club), typeof(string)));
            interests.Choices.Add(new AttributeValueChoice(interests, "Hiking", "hiking"));
            interests.Choices.Add(new AttributeValueChoice(interests, "Food", "food"));
            var featured = AttributeHandler.Instance.AddAttribute(new CommunityAttribute("Featured", typeof(Entry), typeof(bool)));
            featured.Choices.Add(new AttributeValueChoice(featured, "Yes", true));

            var anna = new User("anna", "secret", "Anna", "Berg", "anna@example.com", new DateTime(1980, 5, 4), CultureInfo.GetCultureInfo("sv-SE"), "Annie", EntityStatus.Approved);
            // These groups are new. Bob below reuses the stored Members group by name, so that
            // lookup must come after anna is added.
            anna.Groups.Add(new Group("Members"));
            anna.Groups.Add(new Group("Editors"));
            anna.OpenIDs.Add(new OpenID("http://openid.example/anna", "anna"));
            SecurityHandler.Instance.AddUser(anna);
            var bob = new User("bob", "secret", "Bob", "Ek", "bob@example.com", new DateTime(1975, 1, 2), CultureInfo.GetCultureInfo("en-GB"), "", EntityStatus.Approved);
            bob.Groups.Add(SecurityHandler.Instance.GetGroupByName("Members"));
            SecurityHandler.Instance.AddUser(bob);

            var sights = CategoryHandler.Instance.AddCategory(new Category("Sights"));
            // Museums is a child of Sights, so Path describes it as Sights/Museums.
            var museums = CategoryHandler.Instance.AddCategory(new Category("Museums") { Parent = sights });
            var food = CategoryHandler.Instance.AddCategory(new Category("Food"));
            var museumTag = new PredefinedTag(new Tag("museum"), typeof(Club));
            museumTag.Categories.Add(museums);
            TagHandler.Instance.AddPredefinedTag(museumTag);

            var club = new Club("Hikers", "We walk.", new UserAuthor(anna)) { Owner = anna };
            // Both choices are set at once, as a list, for the string attribute.
            club.SetAttributeValue("Interests", new List<string> { "hiking", "food" });
            club.EntityTags.Add(new EntityTag(new Tag("outdoors"), null, club.Author));
            club.Categories.Add(sights);
            // Later lines use the club that AddClub returns, including its NewsBlog and
            // MessageBlog.
            club = ClubHandler.Instance.AddClub(club);
            var news = new Entry(club.NewsBlog, "First trip", "Up the hill.", new UserAuthor(anna));
            news.SetAttributeValue("Featured", true);
            news.Categories.Add(museums);
            news = BlogHandler.Instance.AddEntry(news);
            // One comment by a GuestAuthor with an e-mail address and one by an AnonymousAuthor
            // made from bob, so more kinds of author go into the export.
            BlogHandler.Instance.AddEntryComment(new EntryComment(news, "Nice", "Great walk.", new GuestAuthor("Carl") { Email = "carl@example.com" }));
            BlogHandler.Instance.AddEntryComment(new EntryComment(news, "Again", "When next?", new AnonymousAuthor(bob, "Bobby")));
            BlogHandler.Instance.AddEntry(new Entry(club.MessageBlog, "Hello", "Glad to join.", new UserAuthor(bob)));
            // Fixed dates keep the described text the same whenever the program runs.
            var clubPoll = new Poll("Where next?", "Pick one.", new UserAuthor(anna)) { StartDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 2, 1), IsActive = true };
            clubPoll.Choices.Add(new Choice("Mountains") { Order = 1 });
            clubPoll.Choices.Add(new Choice("Lakes") { Order = 2 });
            clubPoll.Categories.Add(food);
            ClubHandler.Instance.AddClubPoll(club, clubPoll);

            var blog = BlogHandler.Instance.AddBlog(new Blog("Anna's blog", "Notes.", new UserAuthor(anna)));
            BlogHandler.Instance.AddEntry(new Entry(blog, "Museums", "Three to see.", new UserAuthor(anna)));
            // A poll that belongs to no club and has a guest author, added through PollHandler
            // rather than ClubHandler.
            var poll = new Poll("Best food?", "Vote.", new GuestAuthor("Dora")) { StartDate = new DateTime(2026, 3, 1), EndDate = new DateTime(2026, 4, 1) };
            poll.Choices.Add(new Choice("Fish") { Order = 1 });
            PollHandler.Instance.AddPoll(poll);
        }

        /// <summary>The store's content as text, without ids, so that two stores can be compared.</summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            // Attributes are listed only for the two types that Fill gives them to.
            foreach (var type in new[] { typeof(Club), typeof(Entry) })
            {
                foreach (var attribute in AttributeHandler.Instance.GetAttributes(type))
                {
                    text.AppendFormat("Attribute {0}.{1} ({2}): {3}\n", type.Name, attribute.Name, attribute.DataType.Type.Name,
                        string.Join(", ", attribute.Choices.Select(c => c.Text + "=" + c.GetValue<object>())));
                }
            }
            foreach (var user in QueryHandler.Instance.GetQueryResult<IUser, UserCollection>(new UserQuery()))
            {
                // The date format keeps the birth date to the day; anna's prints as 1980-05-04.
                text.AppendFormat("User {0} ({1} {2}, {3}, {4:yyyy-MM-dd}, {5}, alias {6}, {7}); groups: {8}; OpenIDs: {9}\n",
                    user.UserName, user.GivenName, user.SurName, user.EMail, user.BirthDate, user.Culture, user.Alias, user.Status,
                    string.Join(", ", user.Groups.Select(g => g.Name)),
                    string.Join(", ", user.OpenIDs.Select(o => o.ClaimedIdentifier + " (" + o.FriendlyIdentifierForDisplay + ")")));
            }
            // Starts from the categories returned here; DescribeCategories walks down through
            // their children.
            DescribeCategories(text, CategoryHandler.Instance.GetCategories());
            // Only predefined tags for Club are listed, the one type Fill adds them for.
            foreach (var tag in TagHandler.Instance.GetPredefinedTags(typeof(Club), null, null))
            {
                text.AppendFormat("Predefined tag {0} for {1}; categories: {2}\n", tag.Tag.Name, tag.Type.Name, Names(tag.Categories));
            }
            foreach (var club in QueryHandler.Instance.GetQueryResult<Club, ClubCollection>(new ClubQuery()))
            {
                text.AppendFormat("Club {0}: {1} by {2}, owner {3}, {4}{5}\n", club.Header, club.Body, Name(club.Author),
                    club.Owner == null ? "none" : club.Owner.UserName, club.Status, Metadata(club));
                DescribeBlog(text, "news", club.NewsBlog);
                DescribeBlog(text, "messages", club.MessageBlog);
                // The total is required by the paged call and is not used. Page 1 with
                // int.MaxValue as page size reads every poll.
                int total;
                foreach (var poll in ClubHandler.Instance.GetClubPolls(club, 1, int.MaxValue, out total))
                {
                    DescribePoll(text, "  ", poll);
                }
            }
            int count;
            // Standard blogs only; the club news and message blogs are already described under
            // their club above.
            foreach (var blog in BlogHandler.Instance.GetBlogs(BlogType.Standard, null, 1, int.MaxValue, out count))
            {
                DescribeBlog(text, "standard", blog);
            }
            foreach (var poll in QueryHandler.Instance.GetQueryResult<Poll, PollCollection>(new PollQuery()))
            {
                DescribePoll(text, "", poll);
            }
            return text.ToString();
        }

        private static void DescribeCategories(StringBuilder text, CategoryCollection categories)
        {
            foreach (var category in categories)
            {
                // Each category prints with its full path, and parents come before their children,
                // so Sights is followed by Sights/Museums.
                text.AppendFormat("Category {0}\n", Path(category));
                DescribeCategories(text, category.Children);
            }
        }

        private static void DescribeBlog(StringBuilder text, string kind, Blog blog)
        {
            int total;
            text.AppendFormat("  Blog ({0}) {1}: {2} by {3}, {4}{5}\n", kind, blog.Header, blog.Body, Name(blog.Author), blog.Status, Metadata(blog));
            // Only published entries are listed, both approved and unapproved, with the status
            // flags combined by |.
            foreach (var entry in BlogHandler.Instance.GetEntries(blog, EntryPublishState.Published, EntityStatus.Approved | EntityStatus.Unapproved, 1, int.MaxValue, out total))
            {
                text.AppendFormat("    Entry {0}: {1} by {2}{3}\n", entry.Header, entry.Body, Name(entry.Author), Metadata(entry));
                foreach (var comment in BlogHandler.Instance.GetEntryComments(entry, EntityStatus.Approved | EntityStatus.Unapproved, 1, int.MaxValue, out total))
                {
                    text.AppendFormat("      Comment on {0}: {1}: {2} by {3}\n", comment.Entry.Header, comment.Header, comment.Body, Name(comment.Author));
                }
            }
        }

        private static void DescribePoll(StringBuilder text, string indent, Poll poll)
        {
            // Choices are sorted by Order, so storage order does not change the text; the club
            // poll prints "1 Mountains, 2 Lakes".
            text.AppendFormat("{0}Poll {1}: {2} by {3}, {4:yyyy-MM-dd} to {5:yyyy-MM-dd}, active {6}; choices: {7}; categories: {8}\n",
                indent, poll.Header, poll.Body, Name(poll.Author), poll.StartDate, poll.EndDate, poll.IsActive,
                string.Join(", ", poll.Choices.OrderBy(c => c.Order).Select(c => c.Order + " " + c.Text)), Names(poll.Categories));
        }

        private static string Metadata(ExtendableEntityBase entity)
        {
            // Values of a multi-valued attribute are joined with "/", so the club prints
            // "Interests=hiking/food".
            return "; attributes: " + string.Join(", ", entity.GetAttributes().Select(a => a.Name + "=" + string.Join("/", entity.GetAttributeValues<object>(a.Name))))
                + "; tags: " + string.Join(", ", entity.Tags.Select(t => t.Name)) + "; categories: " + Names(entity.Categories);
        }

        private static string Name(IAuthor author)
        {
            // The author's kind is its runtime type name, followed by the name and, only when
            // present, the e-mail in angle brackets.
            return author == null ? "nobody" : author.GetType().Name + " " + author.Name + (string.IsNullOrEmpty(author.Email) ? "" : " <" + author.Email + ">");
        }

        private static string Names(IEnumerable<ICategory> categories)
        {
            return string.Join(", ", categories.Select(Path));
        }

        private static string Path(ICategory category)
        {
            // Recurses through the parents, so Museums under Sights gives Sights/Museums and a
            // category without a parent gives just its name.
            return category.Parent == null ? category.Name : Path(category.Parent) + "/" + category.Name;
        }
    }
}
