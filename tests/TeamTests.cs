/*
 * xUnit tests drive a Game through scripted text commands, then check its screen text and named
 * values. Each test builds its own Game and dismisses the two opening dialogs before anything
 * else. Actions and assertions then alternate, so each check depends on the state left by the
 * steps before it in the same test.
 */
using System.Collections;
using System.Linq;
using Xunit;

// Jobs 11 and 12: one staff member's panel, AI agents, and the company panels.
public class TeamTests
{
    /// <summary>
    /// The leading space matters: "Cloud" matches a line ending in " Cloud" but not one ending in
    /// "SoundCloud".
    /// </summary>
    static bool Button(Game g, string text) => g.Lines("button").Any(l => l.EndsWith(" " + text));

    [Fact]
    public void StaffPanelActsOnTheMemberAndItsAgents()
    {
        // AI-first: a free Prompt Eng on the starter cell (5, 2) and 7 GPU.
        var g = new Game().Start("PetVibe", "AI-first");
        // The click at 510 163 has to bring up the member's panel, since the next check looks for
        // its name label.
        g.Do("press GOT IT\npress Done planning\nclick 510 163");
        Assert.Contains("label 551 64 214 36 Prompt Eng", g.Screen);
        // Enable AI is replaced by two buttons, AI on and Cloud. Cloud then flips to Local, and AI
        // on returns to Enable AI.
        g.Do("press Enable AI");
        Assert.True(Button(g, "AI on") && Button(g, "Cloud"));
        g.Do("press Cloud");
        Assert.True(Button(g, "Local"));
        g.Do("press AI on");
        Assert.True(Button(g, "Enable AI"));
        // an agent on a free cell, its prompt up and down, then decommissioned
        int m0 = g.Get<int>("money");
        // Place and two clicks on the same cell must cost exactly 10000, measured from money read
        // just before.
        g.Do("press Place\nclick 510 327\nclick 510 327");
        Assert.Equal(m0 - 10000, g.Get<int>("money"));
        Assert.Contains("Agent: Full-Stack Eng", g.Screen);
        // The prompt level is credited to the Prompt Eng and goes L0, L1, then back to L0.
        g.Do("press Upgrade prompt");
        Assert.Contains("by Prompt Eng · L1", g.Screen);
        g.Do("press Downgrade prompt");
        Assert.Contains("by Prompt Eng · L0", g.Screen);
        g.Do("press Decommission agent");
        // Only the member's tower remains, and the Sell at the end removes it.
        Assert.Equal(1, g.Get<IList>("towers").Count);
        // hardware from the Manage pages
        m0 = g.Get<int>("money");
        // The member is clicked again to reopen its panel before going to Manage. Buying HW0 costs
        // exactly 7000.
        g.Do("click 510 163\npress Manage\npress HW0\npress Buy $7K");
        Assert.Equal(m0 - 7000, g.Get<int>("money"));
        Assert.Single(g.Lines("IN USE").Where(l => l.StartsWith("label 808 304")));
        // Escape leaves the Manage pages, so the member is clicked once more to reach Vacation.
        g.Do("key Escape\nclick 510 163\npress Vacation");
        Assert.Single(g.Lines("Vac 1"));
        g.Do("press Sell +$");
        Assert.Empty(g.Get<IList>("towers"));
    }

    [Fact]
    public void CompanyPanelsOpenBuyAndClose()
    {
        var g = new Game().Start();
        g.Do("press GOT IT\npress Done planning");
        // tab, button that opens the panel, its heading, what to buy, what that costs
        var panels = new[] {
            ("INFRA / HW", "Server / Infra >", "SERVER & CLOUD", "$7K", 7000),
            ("INFRA / HW", "LLM: Economy >", "Reasoning effort", "Select", 0),
            ("INFRA / HW", "Resilience >", "RESILIENCE PATTERNS", "Buy $14K", 14000),
            ("INFRA / HW", "Pipeline: Manual >", "DEPLOY PIPELINE", null, 0),
            ("INFRA / HW", "Deps: 0% rot >", "DEPENDENCIES & SUPPLY CHAIN", "Enable $12K", 12000),
            ("INFRA / HW", "Rollout: Big-bang >", "PROGRESSIVE ROLLOUT", null, 0),
            ("PEOPLE", "Marketing >", "Pick channels", "Enable", 0),
            ("PEOPLE", "Sales >", "Hire sales methods", "Enable", 0),
            ("PEOPLE", "Benefits >", "EMPLOYEE BENEFITS", "$6K", 6000),
            ("PEOPLE", "Compliance >", "LEGAL & COMPLIANCE", "Hire $9K", 9000),
            ("PRODUCT", "Quality / Tests >", "Unit Tests (JUnitish)", null, 0),
        };
        // Each tuple is one round: open the panel, buy if a buy button is given, then close it.
        foreach (var (tab, open, heading, buy, cost) in panels)
        {
            g.Do("press " + tab);
            g.Button(open);
            Assert.Contains(heading, g.Screen);
            if (buy != null)
            {
                int m = g.Get<int>("money");
                // With this snapshot, a purchase that takes the money but leaves the screen
                // unchanged still fails.
                string before = g.Screen;
                g.Button(buy);
                Assert.Equal(m - cost, g.Get<int>("money"));
                Assert.NotEqual(before, g.Screen);
            }
            // "x" closes a panel, and so does Escape
            if (tab == "INFRA / HW") g.Button("x"); else g.Do("key Escape");
            // Passing the heading as the message shows which panel failed to close.
            Assert.False(g.Screen.Contains(heading), heading);
            Assert.Contains("Sprint 1/18", g.Screen);
        }
        g.Do("press PEOPLE");
        g.Button("Overtime: off");
        g.Button("Mgmt: Scrum");
        Assert.True(Button(g, "Overtime: PAID") && Button(g, "Mgmt: Kanban"));
        // After the loop, petvibe.app opens the resilience panel, and the click at 1000 470 must
        // close it.
        g.Do("press petvibe.app");
        Assert.Contains("RESILIENCE PATTERNS", g.Screen);
        g.Do("click 1000 470");
        Assert.DoesNotContain("RESILIENCE PATTERNS", g.Screen);
        // These values are read only after every panel was used once, and each is expected to be
        // true or 1.
        Assert.True(g.Get<bool>("cbOwned") && g.Get<bool>("depBotOwned"));
        Assert.Equal((1, 1, 1, 1, 1), (g.Get<int>("legalTeam"), g.Get<int>("benefitsMask"), g.Get<int>("marketingMask"), g.Get<int>("salesMask"), g.Get<int>("aiModel")));
    }
}
