/*
 * Fills the credits cast page from leaderboard entries, with two text columns kept line for line
 * in step. The first column holds each name followed by a dotted leader. The second holds a joke
 * role plus an optional score. A separate helper text measures widths so the dots fill the gap
 * between name and role. Roles come from a fixed list read in order and reshuffled whenever it
 * wraps, with the index kept across calls.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreditsCast : CreditsPage
{
    [SerializeField]
    TMP_Text _namesText;
    [SerializeField]
    TMP_Text _rolesText;
    [SerializeField]
    TMP_Text _dotLengthHelper;

    /// <summary>
    /// Only the two visible columns fade; the measuring helper is left out of the page's alpha
    /// changes.
    /// </summary>
    protected override void StoreText()
    {
        _graphics = new Graphic[] { _namesText, _rolesText };
    }

    /// <summary>
    /// Each entry adds two lines to both texts: a full-size line and a half-size line, which is
    /// blank for names and holds the score for roles. When scores are hidden, entries are sorted by
    /// player name into a new list after the titles are picked. Otherwise the caller's order is
    /// kept, so the first entry gets "The Winner".
    /// </summary>
    public void UpdateDisplay(List<LeaderboardEntry> entries, bool displayScores = true)
    {
        float width = _namesText.GetComponent<RectTransform>().sizeDelta.x;
        _namesText.text = "<align=center>Cast\n<align=left>";
        _rolesText.text = "\n<line-height=50%>";

        var rolesList = GenerateTitles(entries.Count, displayScores);

        if(!displayScores)
        {
            entries = entries.OrderBy(x => x.player.name).ToList();
        }

        for(int i = 0; i < entries.Count; i++)
        {
            var playerEntry = entries[i];
            float leftoverWidth = width;

            _dotLengthHelper.text = playerEntry.player.name;
            _dotLengthHelper.ForceMeshUpdate();
            // Worked example: width 800, name 200 and role 300 leave 300, so the loop below adds
            // 15 dot pairs at 20 units each. A negative remainder adds none.
            leftoverWidth -= _dotLengthHelper.textBounds.size.x;

            _dotLengthHelper.text = rolesList[i];
            _dotLengthHelper.ForceMeshUpdate();
            leftoverWidth -= _dotLengthHelper.textBounds.size.x;

            if(i == 0)
            {
                _namesText.text += "<line-height=50%>";
            }
            else
            {
                _namesText.text += "<line-height=100%>";
            }
            // Alpha #BF applies only to the dots; the next line restores full opacity.
            _namesText.text += "<size=100%>" + playerEntry.player.name + "<alpha=#BF>";
            while(leftoverWidth >= 20f)
            {
                leftoverWidth -= 20f;
                _namesText.text += " .";
            }
            _namesText.text += "\n<line-height=100%><size=50%><alpha=#ff>\n";

            if(i == 0)
            {
                _rolesText.text += "<line-height=50%>";
            }
            else
            {
                _rolesText.text += "<line-height=100%>";
            }
            _rolesText.text += "<size=100%><alpha=#ff>" + rolesList[i] + "\n";
            var score = displayScores ? Utils.FormatScore(playerEntry.totalScore) + " Points" : "";
            _rolesText.text += "<line-height=100%><size=50%><alpha=#cc>" + score + "\n";
        }
    }

    /// <summary>
    /// With scores shown, the first title is always "The Winner" and only number minus one roles
    /// are drawn from the list.
    /// </summary>
    List<string> GenerateTitles(int number, bool displayingScores)
    {
        List<string> result = new List<string>();

        if(displayingScores)
        {
            result.Add("The Winner");
        }

        while(result.Count < number)
        {
            // Because _rolesIndex starts at 10000, the first draw wraps, so the list is shuffled
            // before its first use. Within one pass through the array, no role repeats.
            ++_rolesIndex;
            if(_rolesIndex >= _roles.Length)
            {
                _rolesIndex = 0;
                _roles.Shuffle();
            }
            result.Add(_roles[_rolesIndex]);
        }

        return result;
    }

    readonly string[] _roles = new string[]
    {
        "Man with Umbrella",
        "Child Riding Dog",
        "Ugly Woman #2",
        "Redheaded Man",
        "Hare Krishna",
        "Terror Dog ",
        "Smelly Prisoner",
        "Divorced Man",
        "Sexy Party Guest",
        "Stevie's Friends",
        "Man in Taxi #2 ",
        "Kid at Hot Dog Stand",
        "T-Shirt Vendor",
        "Party Kid",
        "Farting Woman #3",
        "Double Dutch Girl",
        "Featured Zombie",
        "Customer in Pizzeria ",
        "Band Conductor",
        "Bub Dunkeey",
        "Dead Body #2",
        "Man at Party",
        "Angry Secretary",
        "Beach Walker",
        "Handsome Bank Guard",
        "Vegas Cop",
        "Korean Child",
        "Cyborg Assassin #4",
        "Old Villager",
        "Co-Pilot",
        "Sexy Lunch Lady",
        "Old Golfer",
        "Annoying Brit",
        "Paramedic",
        "Ugly Bodybuilder",
        "Man at Pier",
        "Angry Motorist",
        "Dougie Janks",
        "Annoying Kid #3",
        "Concert-goer",
        "Man with Stain",
        "Old Lifeguard",
        "Pogo Stick Girl",
        "Creepy Russian Kid",
        "Naked Man #2",
        "Crazed Fan",
        "Sally Keysack",
        "Sexy FBI Agent",
        "2nd Soldier Zombie",
        "Polish Workman",
        "Volleyball Coach",
        "Fat Baby #3",
        "Group Leader",
        "Airline Attendant",
        "Mookie's Second Wife",
        "Shocked Woman",
        "Pog Salesman",
        "Spud Guzmann, Jr.",
        "Ricky Buckets",
        "Young Cop",
        "Frankie \"Dorkman\" Plong",
        "Big Daddy",
        "Craig D'Eggs, Sr.",
        "Baby Jordan",
        "Banquet Guest ",
        "Maitre D'",
        "Tall Hunk",
        "Fatty Liver",
        "Digital Bee #2",
        "Sleepy Chef",
        "Football Hooligan",
        "Donkey #2",
        "Drunk Dentist",
        "Dead Prom Queen",
        "Sassy Fashion Designer",
        "Bartender",
        "Cranky Meteorologist",
        "Sad Circus Worker",
        "Failed Musician",
        "Female Bailiff #2",
        "Man #1 at Auto Shop",
        "Taco Assistant",
        "Smelly Diplomat",
        "Icee Man",
        "Mark's Girlfriend",
        "Zombie",
        "Bill's Poodle",
        "Smelly Woman #3",
        "Booger Kid",
        "Window Cleaner #2",
        "Gum Chewer",
        "Bad Breath Kid",
        "Firefighter",
        "Sweaty Fundraiser",
        "Jim's Doctor",
        "Announcer at Airfield",
        "Butt Doctor",
        "Blind Driver #2",
        "Kurt's Driver",
        "Burn Victim",
        "Stock Car Racing Fan",
    };
    /// <summary>
    /// Persists between calls, so later cast pages continue through the same shuffled order.
    /// </summary>
    int _rolesIndex = 10000;
}
