/*
 * Round-trips community entities through export and import, checks how the export file is written
 * and how delete commands act, and checks that the configuration section can change which
 * serializers and deserializers are registered. Each test passes Program.InNewDomain a
 * configuration path, a data file path and a callback. Callbacks read their data file path from
 * the domain data slot "file" and leave their text in the slot "result". Assertions are made on
 * the string InNewDomain returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EPiServer.Community.Blog;
using EPiServer.Community.Club;
using EPiServer.Community.Poll;
using EPiServer.EntityDataTransfer.Configuration;
using EPiServer.EntityDataTransfer.Deserializer;
using EPiServer.EntityDataTransfer.Transfer;
using EntityTransfer;
using Xunit;

// Each store is filled in an application domain of its own, so every test starts from an empty store.
public class EntityTransferTests
{
    /// <summary>
    /// Path.GetTempFileName creates a new zero-byte file, so with null text the caller gets an
    /// existing empty file to write into. Otherwise the text is written over it.
    /// </summary>
    private static string TempFile(string text = null)
    {
        string file = Path.GetTempFileName();
        if (text != null)
        {
            File.WriteAllText(file, text);
        }
        return file;
    }

    /// <summary>
    /// Has a value only once the current domain's "file" slot has been set; until then GetData
    /// returns null and so does this property.
    /// </summary>
    private static string File_ { get { return (string)AppDomain.CurrentDomain.GetData("file"); } }

    /// <summary>
    /// Overwrites any earlier value in the slot, so only a callback's last call counts.
    /// </summary>
    private static void Result(string text)
    {
        AppDomain.CurrentDomain.SetData("result", text);
    }

    [Fact]
    public void ExportedCommunityComesBackWholeInAnEmptyStore()
    {
        string file = TempFile();
        // Export and import share nothing but the file, so the two descriptions being equal means
        // the import rebuilt every entity with no loss or change.
        string exported = Program.InNewDomain(null, file, Program.FillExportAndDescribe);
        string imported = Program.InNewDomain(null, file, Program.ImportAndDescribe);

        Assert.Contains("Club Hikers: We walk. by UserAuthor Annie <anna@example.com>, owner anna", exported);
        Assert.Contains("Poll Best food?: Vote. by GuestAuthor Dora", exported);
        Assert.Equal(exported, imported);
    }

    [Fact]
    public void AnEntityMetTwiceIsWrittenOnceAndThenReferenced()
    {
        string file = TempFile();
        Program.InNewDomain(null, file, Program.FillExportAndDescribe);

        // Descendants finds Entity elements at any depth. An entity written in full carries
        // UniqueId and a repeated one carries ReferenceId, so the ids must be distinct, at least
        // one reference must exist, and each reference must name a written id.
        var entities = XDocument.Load(file).Descendants("Entity").ToList();
        var ids = entities.Select(e => (string)e.Attribute("UniqueId")).Where(id => id != null).ToList();
        var references = entities.Select(e => (string)e.Attribute("ReferenceId")).Where(id => id != null).ToList();
        Assert.Equal(ids.Count, ids.Distinct().Count());
        Assert.NotEmpty(references);
        Assert.All(references, id => Assert.Contains(id, ids));
    }

    private static void FillAndImport()
    {
        // Filling first gives the delete commands in the file something to remove.
        Program.Fill();
        Program.Import(File_);
        Result(Program.Describe());
    }

    [Fact]
    public void DeleteCommandsRemoveTheClubsAndTheBlogsOfAType()
    {
        // The Club command has no filter and removes every club; the Blog command is limited to
        // BlogType Standard.
        string commands = TempFile(@"<Collection><Collection>
  <Command EntityType=""Club""><Property Name=""Command"">Delete</Property></Command>
  <Command EntityType=""Blog""><Property Name=""Command"">Delete</Property><Property Name=""BlogType"">Standard</Property></Command>
</Collection></Collection>");

        string left = Program.InNewDomain(null, commands, FillAndImport);

        Assert.DoesNotContain("Club Hikers", left);
        Assert.DoesNotContain("Blog (standard)", left);
        Assert.Contains("Poll Best food?", left);
        Assert.Contains("User anna", left);
    }

    private static void ImportTwice()
    {
        Program.Import(File_);
        Program.Import(File_);
        Result(Program.Describe());
    }

    [Fact]
    public void ASecondImportReusesUsersCategoriesAttributesAndTags()
    {
        string file = TempFile();
        Program.InNewDomain(null, file, Program.FillExportAndDescribe);

        string twice = Program.InNewDomain(null, file, ImportTwice);

        // Multiline lets ^ match at each line start, and Escape makes "?" and "." literal. The
        // trailing space or newline keeps, for example, "Sights/Museums" from matching a longer
        // category path.
        Func<string, int> count = line => Regex.Matches(twice, "^" + Regex.Escape(line), RegexOptions.Multiline).Count;
        Assert.Equal(1, count("User anna "));
        Assert.Equal(1, count("Category Sights/Museums\n"));
        Assert.Equal(1, count("Attribute Club.Interests "));
        Assert.Equal(1, count("Predefined tag museum "));
        // Clubs are created again on the second import, while users, categories, attributes and
        // tags are found and reused.
        Assert.Equal(2, count("Club Hikers"));
    }

    private static void ListExportOrder()
    {
        Program.Fill();
        using (var context = new SerializerContext(EntityTransferConfiguration.Instance, new EntityWriter(File_)))
        {
            // Blog is requested before Club, yet Distinct keeps the first appearance of each type
            // name, so "Club,Blog" shows clubs are listed first.
            Result(string.Join(",", context.GetExportData(new[] { "Blog", "Club" }).Select(e => e.GetType().Name).Distinct()));
        }
    }

    [Fact]
    public void ExportListsWhatAnEntityDependsOnFirst()
    {
        Assert.Equal("Club,Blog", Program.InNewDomain(null, TempFile(), ListExportOrder));
    }

    private static void DescribeConfiguration()
    {
        var configuration = EntityTransferConfiguration.Instance;
        // A lookup with nothing registered returns null, which is reported as "none".
        Func<Type, string> serializer = type => configuration.GetSerializer(type) == null ? "none" : configuration.GetSerializer(type).EntityName;
        Func<string, string> deserializer = name => configuration.GetDeserializer(name) == null ? "none" : configuration.GetDeserializer(name).GetType().Name;
        Result(string.Join(" ", serializer(typeof(Poll)), serializer(typeof(Club)), serializer(typeof(Entry)),
            deserializer("Voting"), deserializer("Poll"), deserializer("Club")));
    }

    [Fact]
    public void TheConfigurationSectionAddsRemovesAndClears()
    {
        string config = TempFile(@"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <section name=""episerver.entityTransfer"" type=""EPiServer.EntityDataTransfer.Configuration.EntityTransferSection, EPiServer.EntityDataTransfer"" />
  </configSections>
  <episerver.entityTransfer>
    <serializers>
      <remove name=""Entry"" />
      <add name=""Voting"" type=""EPiServer.EntityDataTransfer.Serializer.PollSerializer, EPiServer.EntityDataTransfer"" entityType=""EPiServer.Community.Poll.Poll, EPiServer.Community"" />
    </serializers>
    <deserializers>
      <clear />
      <add name=""Voting"" type=""EPiServer.EntityDataTransfer.Deserializer.PollDeserializer, EPiServer.EntityDataTransfer"" />
    </deserializers>
  </episerver.entityTransfer>
</configuration>");

        // Poll maps to the added Voting serializer and Club keeps its serializer. Entry was
        // removed, so it gives "none". The cleared deserializers leave only Voting, so Poll and
        // Club give "none". No data file is needed here, so it is null.
        Assert.Equal("Voting Club none PollDeserializer none none", Program.InNewDomain(config, null, DescribeConfiguration));
    }
}
