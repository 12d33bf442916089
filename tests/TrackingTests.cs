/*
 * Tests DNATrackingManager, which sends events to the client given to Init: custom events
 * serialized to JSON from their fields, context start and stop events, and a localization event.
 * The event client from Facade keeps the events it receives in Events, which the tests read.
 */
using DNA;
using SimpleJSON;
using UbiServices;
using Xunit;

public class TrackingTests
{
    public struct Position : DNATrackingManager.IDNAEventSubStruct
    {
        public int x;
        public int y;
    }

    public enum Mode { Story, Raid }

    public struct FloorEndArgs : DNATrackingManager.IDNAEventArgs
    {
        public string Name { get { return "floor_end"; } }
        public int floor;
        public float time;
        public bool boss;
        public string castle;
        public Mode mode;
        public Position pos;
        /// <summary>
        /// Fields marked IgnoreField are left out of the JSON.
        /// </summary>
        [DNATrackingManager.IgnoreField]
        public int secret;
    }

    [Fact]
    public void AnEventsFieldsArePushedAsJsonUnderItsName()
    {
        TestSetup.FreshPlayer();
        var client = new Facade().getEventClient();
        DNATrackingManager.Init(client);

        DNATrackingManager.GenericCustomEventHandler(new FloorEndArgs { floor = 3, time = 1.5f, boss = true, mode = Mode.Raid, pos = new Position { x = 4, y = 5 }, secret = 9 });

        var pushed = Assert.IsType<EventInfoCustom>(Assert.Single(client.Events));
        Assert.Equal("floor_end", pushed.Name);
        JSONNode json = JSON.Parse(pushed.Content);
        Assert.Equal(3, json["floor"].AsInt);
        Assert.Equal(1.5f, json["time"].AsFloat);
        Assert.True(json["boss"].AsBool);
        // The unset castle string is written as an empty value.
        Assert.Equal("", json["castle"].Value);
        // An enum is written by its name.
        Assert.Equal("Raid", json["mode"].Value);
        // The nested Position struct is flattened into posx and posy.
        Assert.Equal((4, 5), (json["posx"].AsInt, json["posy"].AsInt));
        // Seven keys: floor, time, boss, castle, mode, posx and posy; neither secret nor the Name
        // property is among them.
        Assert.Equal(7, json.Count);
    }

    [Fact]
    public void ContextAndLocalizationEventsArePushed()
    {
        TestSetup.FreshPlayer();
        var client = new Facade().getEventClient();
        DNATrackingManager.Init(client);

        DNATrackingManager.StartContextEvent("menu", "shop");
        DNATrackingManager.StopContextEvent("menu", "shop");
        DNATrackingManager.LocalizationEvent();

        Assert.Equal(3, client.Events.Count);
        var start = Assert.IsType<EventInfoContextStart>(client.Events[0]);
        Assert.Equal(("menu", "shop"), (start.ContextType, start.ContextName));
        Assert.IsType<EventInfoContextStop>(client.Events[1]);
        var localization = Assert.IsType<EventInfoGameLocalization>(client.Events[2]);
        // The localization event reports English as the text language here.
        Assert.Equal(LanguageId.Enum.EN, localization.TextLanguage);
    }

    [Fact]
    public void WithoutAClientNothingIsSent()
    {
        TestSetup.FreshPlayer();
        var earlier = new Facade().getEventClient();
        DNATrackingManager.Init(earlier);
        // Init with null drops the earlier client, so none of the calls below reach it.
        DNATrackingManager.Init(null);

        DNATrackingManager.GenericCustomEventHandler(new FloorEndArgs());
        DNATrackingManager.StartContextEvent("menu", "shop");
        DNATrackingManager.LocalizationEvent();

        Assert.Empty(earlier.Events);
    }
}
