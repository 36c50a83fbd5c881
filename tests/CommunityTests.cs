/*
 * Drives the game's community screens the way a player would: it calls main menu handlers and runs
 * buttons' onClick delegates through EventDelegate.Execute, then reads the NGUI labels, sprites
 * and colliders that the screens build from the server replies. Each test first runs the scene
 * until the main menu state, then uses RunUntil to wait for the next state or condition.
 * FENNOVOLabel is checked through its line objects: Label_objects holds one object per line,
 * V_Last_object is read as the last line's index, and a line's text pieces are the non-empty
 * UILabels under it. Bb builds a detached white label of size 20, so BB code rules can be checked
 * without opening a screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameCore.Common;
using GameCore.UI.Best;
using GameCore.UI.Chat;
using GameCore.UI.Forum;
using GameCore.UI.MainMenu;
using GameCore.UI.MarketRating;
using GameCore.UI.Online;
using GameCore.UI.ProfileMain;
using GameCore.UI.Tickets;
using UnityEngine;
using Xunit;

/// <summary>
/// Chat, forum with BB codes, ratings (best, market rating), who is online, tickets; and the rules by
/// which FENNOVOLabel turns BB codes into NGUI colours and styles.
/// </summary>
public class CommunityTests
{
    /// <summary>
    /// The chat is opened twice to check that a second visit fills it from the reply the same way
    /// as the first. The close button must bring the state back to the main menu so that the loop
    /// can open the chat again.
    /// </summary>
    [Fact]
    public void TheChatButtonShowsTheServersPostsAndTheirSmilesEachTimeItOpens()
    {
        using (var game = new Game("community"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIChat chat = game.Screen<UIChat>();

            for (int open = 0; open < 2; open++)
            {
                game.Screen<UIMainMenu>().OnChat();

                Assert.True(game.RunUntilState(StateMachine.GameState.Chat));
                Assert.Equal("Chat", chat.labelTitle.text);
                // Each child of Obj_panel_anchor is a post row, and the row's Label_Message child
                // carries its FENNOVOLabel.
                FENNOVOLabel[] posts = chat.Obj_panel_anchor.transform.Cast<Transform>().Select(p => p.Find("Label_Message").GetComponent<FENNOVOLabel>()).ToArray();
                // Posts whose V_Last_object is below zero built no line objects, so their text is
                // read from the label itself. The colour tags in front of the name and the message
                // are part of the expected text. OrderBy makes the check independent of row order.
                Assert.Equal(new[] { "[251A12]      Ann: [502E10]Hello all", "[251A12]      Bob: [502E10]Hi Ann" },
                    posts.Where(p => p.V_Last_object < 0).Select(p => p.GetComponent<UILabel>().text).OrderBy(t => t));
                // The post with a smile is drawn from its pieces: the words and the smile's picture.
                FENNOVOLabel smiled = Assert.Single(posts, p => p.V_Last_object == 0);
                // Spaces between words become empty or padded pieces, which is why each piece is
                // trimmed and empty ones are dropped. The bold word keeps NGUI's [b] tag inside
                // its own piece.
                Assert.Equal(new[] { "Cid:", "[b]Good[/b]", "morning" }, Pieces(smiled).Select(l => l.text.Trim()).Where(t => t.Length > 0));
                // A single UI2DSprite under the first line object is the smile's picture.
                Assert.Single(smiled.Label_objects[0].GetComponentsInChildren<UI2DSprite>());

                EventDelegate.Execute(chat.Button_close.onClick);
                Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            }
        }
    }

    [Fact]
    public void ScrollingBackThroughTheChatDrawsTheSmilesOfTheOlderPosts()
    {
        using (var game = new Game("community/longchat"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            game.Screen<UIMainMenu>().OnChat();
            Assert.True(game.RunUntilState(StateMachine.GameState.Chat));
            UIChat chat = game.Screen<UIChat>();

            // Dragged back a row at a time: the rows that leave the view are used again for the older posts.
            for (int row = 0; row < 12; row++)
            {
                // Twelve moves of 100 units drag the list back by 1200 units in all. A condition
                // that never holds makes RunUntil run the scene for the full 0.2 s, which gives
                // the list time to reuse rows between moves.
                chat.ScrollV.MoveRelative(Vector3.down * 100f);
                game.Scene.RunUntil(() => false, 0.2f);
            }
            // One more second lets the drag settle before the rows are read.
            game.Scene.RunUntil(() => false, 1f);

            // Only active rows are read, since rows outside the view may be kept inactive.
            FENNOVOLabel[] shown = chat.Obj_panel_anchor.transform.Cast<Transform>().Where(p => p.gameObject.activeSelf)
                .Select(p => p.Find("Label_Message").GetComponent<FENNOVOLabel>()).ToArray();
            // A piece that reads exactly "1" shows that older posts were drawn into the reused
            // rows.
            Assert.Contains(shown, p => Pieces(p).Any(l => l.text == "1"));
            // Every visible post, reused or not, must have built exactly one line with exactly one
            // smile sprite. A reused row whose smile is missing or doubled fails here.
            Assert.All(shown, p =>
            {
                Assert.Equal(0, p.V_Last_object);
                Assert.Single(p.Label_objects[0].GetComponentsInChildren<UI2DSprite>());
            });
        }
    }

    [Fact]
    public void TheForumOpensASectionThenAThreadWhoseMessageIsDrawnFromItsBbCodes()
    {
        using (var game = new Game("community"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIForum forum = game.Screen<UIForum>();

            game.Screen<UIMainMenu>().OnForum();
            Assert.True(game.RunUntilState(StateMachine.GameState.Forum));
            Assert.Equal("Forum", forum.NameLabel.text);
            // Row finds the section by its "Text" label, and Click runs that row's button.
            // RunUntil then waits up to 5 s for the title to take the section's name, which marks
            // the next list as loaded.
            Click(Row(forum.UList.transform, "Text", "News"));
            Assert.True(game.Scene.RunUntil(() => forum.NameLabel.text == "News", 5f));
            Click(Row(forum.UList.transform, "Text", "Patch notes"));
            Assert.True(game.Scene.RunUntil(() => forum.NameLabel.text == "Patch notes", 5f));

            // The thread's message row is found by its author's name label.
            Transform message = Row(forum.UList.transform, "Label_PlayerName", "Admin");
            List<UILabel> pieces = Pieces(message.Find("Label_Message").GetComponent<FENNOVOLabel>());
            // Joined together, the pieces give back the message with the bold tag turned into
            // NGUI's. The last piece is red, so the coloured word is drawn as a piece of its own.
            Assert.Equal("[b]New[/b] arena", string.Concat(pieces.Select(p => p.text)));
            Assert.Equal(Color.red, pieces.Last().color);
        }
    }

    [Fact]
    public void TheBestListShowsThePlacesAndThePlayersOwn()
    {
        using (var game = new Game("community"))
        {
            // A saved player (the program's start value) is named in the list.
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIMainMenu>().OnBest();

            Assert.True(game.RunUntilState(StateMachine.GameState.Best));
            UIBest best = game.Screen<UIBest>();
            // Each row joins its place, name and rating with spaces. The rows are sorted, so the
            // order in which they are laid out does not matter.
            Assert.Equal(new[] { "1 Ann 900", "2 Hero 800", "3 Bob 700" },
                best.Panel_anchor.GetComponentsInChildren<UIBest_element>().Select(e => e.Place.text + " " + e.Name.text + " " + e.Rating.text).OrderBy(t => t));
            // Button_GoTo carries the player's own row, and it must match the player's line in the
            // list: place 2.
            Transform mine = best.Button_GoTo.transform;
            Assert.Equal("2 Hero 800", mine.Find("Label_place").GetComponent<UILabel>().text + " " + mine.Find("Label_name").GetComponent<UILabel>().text
                + " " + mine.Find("Label_raiting").GetComponent<UILabel>().text);
        }
    }

    [Fact]
    public void APlayerSearchedByNameOnTheBestScreenIsTheProfileShown()
    {
        using (var game = new Game("community"))
        using (var server = new ServerLog())
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            game.Screen<UIMainMenu>().OnBest();
            Assert.True(game.RunUntilState(StateMachine.GameState.Best));
            UIBest best = game.Screen<UIBest>();

            // Typing a name into the input and running the search button's onClick is enough; the
            // reply then opens the other-profile state.
            best.Input_find_player.value = "Grim";
            EventDelegate.Execute(best.Button_search_player.onClick);

            Assert.True(game.RunUntilState(StateMachine.GameState.OtherProfile));
            // server.First gives the first logged line of the search call, and its form must carry
            // the typed name.
            Assert.Contains("form={name=Grim}", server.First("/api/best/searchPlayer"));
            UIProfileMain profile = UIProfileMain.inst;
            Assert.True(profile.gameObject.activeSelf);
            Assert.Equal("Grim", profile.L_name.text);
            Assert.EndsWith("Grim, level 18", UIProfileMain.CharInfoAbout.L_info_name.text);
            // The strength, health and armour labels are read in that order.
            Assert.Equal(new[] { "200", "450", "150" }, new[] { profile.L_str.text, profile.L_health.text, profile.L_armor.text });

            // The found player's training is asked for by the id in the reply.
            EventDelegate.Execute(UIProfileMain.CharInfoAbout.Button_info_training.onClick);
            // Waits up to 10 s for the training request to be logged with the id taken from the
            // search reply.
            Assert.True(game.Scene.RunUntil(() => server.Has("/api/player/train query={id=77}"), 10f));
        }
    }

    [Fact]
    public void AReachedLevelAsksForAMarketRatingOnTheMainMenuAndFiveStarsCloseIt()
    {
        // The main menu's reply tells of a level reached.
        using (var game = new Game("community/levelup"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            UIMarketRating rating = game.Screen<UIMarketRating>();
            // The window and its main frame must both be active for the rating request to be
            // visible.
            Assert.True(rating.gameObject.activeSelf && rating.mainFrame.activeSelf);
            Assert.Equal("Want to really make the game better?", rating.labelDescription.text);

            // btnRateGame[4] is the fifth button, which is the five-star choice.
            EventDelegate.Execute(rating.btnRateGame[4].onClick);

            // The five-star click closes the window at once, without running the scene. Because
            // PlayerPrefs defaults to 0 here, a missing counter fails the next check.
            Assert.False(rating.gameObject.activeSelf);
            Assert.Equal(101, PlayerPrefs.GetInt("MarketRatingType_Counter_1001", 0));
        }
    }

    [Fact]
    public void WhoIsOnlineListsThePlayersWithTheirRatings()
    {
        using (var game = new Game("community"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIMainMenu>().OnWhoOnline();

            Assert.True(game.RunUntilState(StateMachine.GameState.Online));
            UIOnline online = game.Screen<UIOnline>();
            UILabel[] rows = online.grid.GetComponentsInChildren<UILabel>();
            // Each row is a name and a rating joined by two spaces. The first row takes
            // online.color_online and the second takes color_offline.
            Assert.Equal(new[] { "Ann  900", "Bob  700" }, rows.Select(l => l.text));
            Assert.Equal(online.color_online, rows[0].color);
            Assert.Equal(online.color_offline, rows[1].color);
            Assert.Equal("2", online.L_online_count.text);
            Assert.Equal("1/1", online.L_page.text);
        }
    }

    [Fact]
    public void TheTicketsButtonListsTheTicketsWithoutTheDeviceInformationAndTheSupportsWithoutTheIcon()
    {
        using (var game = new Game("community"))
        {
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));

            game.Screen<UIMainMenu>().OnTickets();

            Assert.True(game.RunUntilState(StateMachine.GameState.Ticket));
            UITickets tickets = game.Screen<UITickets>();
            UITicketElement[] rows = tickets.GetComponentsInChildren<UITicketElement>();
            // These rows are not sorted, so they must come in this order, with the support's reply
            // first.
            Assert.Equal(new[] { "Support We found it", "Me Lost my sword" },
                rows.Select(r => r.transform.Find("name").GetComponent<UILabel>().text + " " + r.transform.Find("desc").GetComponent<UILabel>().text));
            // A support ticket hides the player's icon, not its row.
            Assert.Equal(new[] { false, true }, rows.Select(r => r.transform.Find("icon_frame").gameObject.activeSelf));
            // pagingLabel is read through Field, which also finds non-public fields.
            Assert.Equal("1 / 1", Field<UILabel>(tickets, "pagingLabel").text);
            Assert.Equal(4, UITickets.forumHelpId);
        }
    }

    [Fact]
    public void AFirstTicketWrittenFromTheForumViewShowsInTheTicketList()
    {
        using (var replies = new RepliesCopy("community"))
        using (var game = new Game(replies.Folder))
        {
            // The ticket reply is first switched to the one from community/notickets, so the
            // screen opens with no tickets.
            replies.Answer("api/ticket.json", "community/notickets/api/ticket.json");
            Assert.True(game.RunUntilState(StateMachine.GameState.MainMenu));
            game.Screen<UIMainMenu>().OnTickets();
            Assert.True(game.RunUntilState(StateMachine.GameState.Ticket));
            UITickets tickets = game.Screen<UITickets>();

            // No tickets yet: the forum view's question button opens the form, and the sent ticket
            // brings the list once the form has slid out.
            tickets.OnQuestion();
            // The reply is switched back before sending, so the list loaded after the send holds
            // the two tickets of the community reply.
            replies.Answer("api/ticket.json", "community/api/ticket.json");
            Field<UIInput>(tickets, "input").value = "Lost my sword";
            tickets.SendTicket();
            // ticketListPanel is read through Field; waiting for it to become active means waiting
            // for the form to slide out.
            Assert.True(game.Scene.RunUntil(() => Field<GameObject>(tickets, "ticketListPanel").activeSelf, 5f));
            Assert.Equal(2, tickets.GetComponentsInChildren<UITicketElement>().Length);
        }
    }

    [Fact]
    public void BbCodesBecomeNguiColoursStylesSizesLinesAndLinks()
    {
        using (var game = new Game("community"))
        {

            // Colour names ignore case; '#' takes hex; an unknown name and [/color] give the label's own colour.
            List<UILabel> p = Pieces(Bb("[color=Red]a[/color][color=#00FF00]g[color=nosuch]d"));
            // On Bb's white label, the unknown colour name leaves "d" white, and "#00FF00" makes
            // "g" pure green.
            Assert.Equal(new[] { "a", "g", "d" }, p.Select(l => l.text));
            Assert.Equal(new[] { Color.red, Color.green, Color.white }, p.Select(l => l.color));

            // [b] and [i] (any case) become NGUI's tags; [u] is dropped.
            p = Pieces(Bb("[B]x[/B][i]y[/i][u]z[/u]"));
            Assert.Equal(new[] { "[b]x[/b]", "[i]y[/i]", "z" }, p.Select(l => l.text));

            // Font sizes: large above the label's own, [/font] back to it, small below.
            p = Pieces(Bb("[font=large]L[/font]m[font=small]s"));
            // "m" follows [/font] and gets back Bb's size of 20. The large and small sizes are
            // only compared with that value.
            Assert.Equal(20, p[1].fontSize);
            Assert.True(p[0].fontSize > 20 && p[2].fontSize < 20);

            // [br] starts a new line object.
            FENNOVOLabel lines = Bb("one[br]two");
            Assert.Equal(1, lines.V_Last_object);
            Assert.Equal("two", Assert.Single(Pieces(lines, 1)).text);

            // A [url] word is clickable; a smile tag becomes a picture.
            FENNOVOLabel link = Bb("[url=player=5]Ann[/url] :)");
            // The link word is clickable through a BoxCollider on its piece, and ":)" gives the
            // line's only sprite.
            Assert.NotNull(Pieces(link).First(l => l.text == "Ann").GetComponent<BoxCollider>());
            Assert.Single(link.Label_objects[0].GetComponentsInChildren<UI2DSprite>());
        }
    }

    // ---- helpers ----


    static T Field<T>(object owner, string name)
    {
        // Reads an instance field whether it is public or not. A wrong name makes GetField return
        // null so that GetValue throws, and a wrong T fails the cast.
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
    }

    /// <summary>The row under list whose child label shows text.</summary>
    static Transform Row(Transform list, string label, string text)
    {
        // Rows without the label are skipped before its text is read. First throws when no row
        // matches, which fails the test.
        return list.Cast<Transform>().First(r => r.Find(label) != null && r.Find(label).GetComponent<UILabel>().text == text);
    }

    static void Click(Transform row)
    {
        // Runs the row button's onClick delegates directly, without any touch event.
        EventDelegate.Execute(row.GetComponent<UIButton>().onClick);
    }

    /// <summary>A white label of font size 20 that FENNOVOLabel fills from text.</summary>
    static FENNOVOLabel Bb(string text)
    {
        // The size and colour set here are what the BB code test compares against: 20 is the size
        // [/font] returns to, and white is the colour an unknown name falls back to.
        var go = new GameObject("Label");
        UILabel label = go.AddComponent<UILabel>();
        label.fontSize = 20;
        label.width = 1000;
        label.color = Color.white;
        FENNOVOLabel bb = go.AddComponent<FENNOVOLabel>();
        // GenerateLabelObjects fills Label_objects with one object per line and sets V_Last_object
        // to the last line's index.
        bb.GenerateLabelObjects(text);
        return bb;
    }

    /// <summary>The text pieces that FENNOVOLabel made for one of its lines, non-empty, in order.</summary>
    static List<UILabel> Pieces(FENNOVOLabel bb, int line = 0)
    {
        // Empty pieces are dropped so that spacing pieces do not shift the indexes the tests use.
        return bb.Label_objects[line].GetComponentsInChildren<UILabel>().Where(l => l.text.Length > 0).ToList();
    }
}
