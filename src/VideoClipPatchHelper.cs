/*
 * Keeps a fixed catalogue of video clip file names, grouped by the patch version that added them,
 * and answers version questions about those clips. The first construction builds two shared static
 * indexes from the hard-coded sets: a union of every name, and a map from version number to its
 * set. Every later instance reuses those indexes. CanUseClip uses both indexes to decide whether a
 * clip is allowed up to a given minimum version, and GetClipPatchVersion maps a name back to its
 * version key. EnsureMostRecentInCurrentGame reorders a caller's list in place so that one clip
 * from each newer version comes first. All lookups are exact, case-sensitive matches on the full
 * file name, extension included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds no per-instance state: the first instance writes the static indexes, and every instance
/// afterwards only reads them.
/// </summary>
public class VideoClipPatchHelper {

    /// <summary>
    /// Also the highest version EnsureMostRecentInCurrentGame scans, so a set registered in
    /// VERSION_LOOKUP under a key above this value never has its clips moved to the front.
    /// </summary>
    public const int CURRENT_CLIP_VERSION = 8; // Change this for every clip patch. So for the first one, it would be 0.

    /// <summary>
    /// Union of every version set, built once by Init and null until the first instance is
    /// constructed. Names listed in several sets appear here once. CanUseClip treats a name missing
    /// from here as always usable, and GetClipPatchVersion gives it no version.
    /// </summary>
    private static HashSet<string> ALL_CLIPS;
    /// <summary>
    /// Maps version numbers 0 to 8 to their clip sets, and key 6 points at CHRISTMAS_CLIPS. The
    /// sets are stored by reference, so this map sees later changes to those set objects, while
    /// ALL_CLIPS, being a copy, does not.
    /// </summary>
    private static Dictionary<int, HashSet<string>> VERSION_LOOKUP;
    /// <summary>
    /// Version 0 set. CanUseClip accepts these for any non-null minimum of 0 or more, while
    /// EnsureMostRecentInCurrentGame never moves them. Entries are exact file names, so every
    /// separator and capital must match what callers pass.
    /// </summary>
    private static HashSet<string> V0_CLIPS = new HashSet<string> {
        "A_Case_of_Spring_Fever-Clip001.mp4",
        "A_Case_of_Spring_Fever-Clip002.mp4",
        "A_Case_of_Spring_Fever-Clip003.mp4",
        "A_Case_of_Spring_Fever-Clip004.mp4",

        "A_Day_With_Fireman_Bill-Clip001.mp4",
        "A_Day_With_Fireman_Bill-Clip002.mp4",
        "A_Day_With_Fireman_Bill-Clip003.mp4",
        "A_Day_With_Fireman_Bill-Clip004.mp4",
        "A_Day_With_Fireman_Bill-Clip005.mp4",

        "A_Lunchroom_Goes_Bananas-Clip001.mp4",
        "A_Lunchroom_Goes_Bananas-Clip002.mp4",
        "A_Lunchroom_Goes_Bananas-Clip003.mp4",
        "A_Lunchroom_Goes_Bananas-Clip004.mp4",
        "A_Lunchroom_Goes_Bananas-Clip005.mp4",
        "A_Lunchroom_Goes_Bananas-Clip006.mp4",

        "Arranging_The_Buffet_Supper-Clip001.mp4",
        "Arranging_The_Buffet_Supper-Clip002.mp4",
        "Arranging_The_Buffet_Supper-Clip003.mp4",

        "At_Your_Fingertips_Cylinders-Clip-001.mp4",
        "At_Your_Fingertips_Cylinders-Clip-002.mp4",

        "At_Your_Fingertips_Grasses-Clip001.mp4",
        "At_Your_Fingertips_Grasses-Clip002.mp4",
        "At_Your_Fingertips_Grasses-Clip003.mp4",
        "At_Your_Fingertips_Grasses-Clip004.mp4",
        "At_Your_Fingertips_Grasses-Clip005.mp4",

        "Attack_from_Space-Clip001.mp4",
        "Attack_from_Space-Clip002.mp4",
        "Attack_from_Space-Clip003.mp4",
        "Attack_from_Space-Clip004.mp4",

        "Attack_of_the_Puppet_People-Clip001.mp4",
        "Attack_of_the_Puppet_People-Clip002.mp4",
        "Attack_of_the_Puppet_People-Clip003.mp4",
        "Attack_of_the_Puppet_People-Clip004.mp4",

        "Attack_of_the_Supermonsters-Clip001.mp4",
        "Attack_of_the_Supermonsters-Clip002.mp4",
        "Attack_of_the_Supermonsters-Clip003.mp4",
        "Attack_of_the_Supermonsters-Clip004.mp4",
        "Attack_of_the_Supermonsters-Clip005.mp4",
        "Attack_of_the_Supermonsters-Clip006.mp4",
        "Attack_of_the_Supermonsters-Clip007.mp4",
        "Attack_of_the_Supermonsters-Clip008.mp4",
        "Attack_of_the_Supermonsters-Clip009.mp4",

        "Bride_of_the_Gorilla-Clip001.mp4",
        "Bride_of_the_Gorilla-Clip002.mp4",
        "Bride_of_the_Gorilla-Clip003.mp4",
        "Bride_of_the_Gorilla-Clip004.mp4",
        "Bride_of_the_Gorilla-Clip005.mp4",

        "Buffalo_Rider-Clip001.mp4",
        "Buffalo_Rider-Clip002.mp4",
        "Buffalo_Rider-Clip003.mp4",
        "Buffalo_Rider-Clip004.mp4",
        "Buffalo_Rider-Clip005.mp4",

        "Cat_Women_of_the_Moon-Clip001.mp4",
        "Cat_Women_of_the_Moon-Clip002.mp4",
        "Cat_Women_of_the_Moon-Clip003.mp4",
        "Cat_Women_of_the_Moon-Clip004.mp4",
        "Cat_Women_of_the_Moon-Clip005.mp4",

        "Charade-Clip001.mp4",
        "Charade-Clip002.mp4",
        "Charade-Clip003.mp4",
        "Charade-Clip004.mp4",
        "Charade-Clip005.mp4",

        "Clean_Club-Clip001.mp4",
        "Clean_Club-Clip002.mp4",
        "Clean_Club-Clip003.mp4",

        "Courtesy_A_Good_Eggsample-Clip001.mp4",
        "Courtesy_A_Good_Eggsample-Clip002.mp4",
        "Courtesy_A_Good_Eggsample-Clip003.mp4",
        "Courtesy_A_Good_Eggsample-Clip004.mp4",
        "Courtesy_A_Good_Eggsample-Clip005.mp4",

        "David_and_Hazel-Clip001.mp4",
        "David_and_Hazel-Clip002.mp4",
        "David_and_Hazel-Clip003.mp4",
        "David_and_Hazel-Clip004.mp4",

        "Dinosaurus-Clip001.mp4",
        "Dinosaurus-Clip002.mp4",
        "Dinosaurus-Clip003.mp4",
        "Dinosaurus-Clip004.mp4",
        "Dinosaurus-Clip005.mp4",

        "First_Aid_For_Children-Clip001.mp4",
        "First_Aid_For_Children-Clip002.mp4",
        "First_Aid_For_Children-Clip003.mp4",

        "Follow_Instructions-Clip001.mp4",
        "Follow_Instructions-Clip002.mp4",
        "Follow_Instructions-Clip003.mp4",
        "Follow_Instructions-Clip004.mp4",
        "Follow_Instructions-Clip005.mp4",

        "Frankenstein's_Daughter-Clip001.mp4",
        "Frankenstein's_Daughter-Clip002.mp4",
        "Frankenstein's_Daughter-Clip003.mp4",
        "Frankenstein's_Daughter-Clip004.mp4",
        "Frankenstein's_Daughter-Clip005.mp4",
        "Frankenstein's_Daughter-Clip006.mp4",

        "Fun_In_Balloonland-Clip001.mp4",
        "Fun_In_Balloonland-Clip002.mp4",
        "Fun_In_Balloonland-Clip003.mp4",
        "Fun_In_Balloonland-Clip004.mp4",
        "Fun_In_Balloonland-Clip005.mp4",
        "Fun_In_Balloonland-Clip006.mp4",

        "Goldilocks_and_the_Three_Bears-Clip001.mp4",
        "Goldilocks_and_the_Three_Bears-Clip002.mp4",
        "Goldilocks_and_the_Three_Bears-Clip003.mp4",
        "Goldilocks_and_the_Three_Bears-Clip004.mp4",

        "High_School_Hero-Clip001.mp4",
        "High_School_Hero-Clip002.mp4",
        "High_School_Hero-Clip003.mp4",

        "How_To_Be_A_Friend-Clip001.mp4",
        "How_To_Be_A_Friend-Clip002.mp4",
        "How_To_Be_A_Friend-Clip003.mp4",
        "How_To_Be_A_Friend-Clip004.mp4",
        "How_To_Be_A_Friend-Clip005.mp4",

        "How_To_Have_A_Moneymaking_Garage_Sale-Clip001.mp4",
        "How_To_Have_A_Moneymaking_Garage_Sale-Clip002.mp4",
        "How_To_Have_A_Moneymaking_Garage_Sale-Clip003.mp4",
        "How_To_Have_A_Moneymaking_Garage_Sale-Clip004.mp4",

        "Invaders_From_Mars-Clip001.mp4",
        "Invaders_From_Mars-Clip002.mp4",
        "Invaders_From_Mars-Clip003.mp4",
        "Invaders_From_Mars-Clip004.mp4",

        "Keep_Off_The_Grass-Clip001.mp4",
        "Keep_Off_The_Grass-Clip002.mp4",
        "Keep_Off_The_Grass-Clip003.mp4",

        "Kids_Guide_to_the_Internet-Clip001.mp4",
        "Kids_Guide_to_the_Internet-Clip002.mp4",
        "Kids_Guide_to_the_Internet-Clip003.mp4",
        "Kids_Guide_to_the_Internet-Clip004.mp4",
        "Kids_Guide_to_the_Internet-Clip005.mp4",

        "Killers_From_Space-Clip001.mp4",
        "Killers_From_Space-Clip002.mp4",
        "Killers_From_Space-Clip003.mp4",
        "Killers_From_Space-Clip004.mp4",
        "Killers_From_Space-Clip005.mp4",

        "Kitty_Cleans_Up-Clip001.mp4",
        "Kitty_Cleans_Up-Clip002.mp4",
        "Kitty_Cleans_Up-Clip003.mp4",

        "Last_Man-Clip001.mp4",
        "Last_Man-Clip002.mp4",

        "Let's_Measure-Clip001.mp4",
        "Let's_Measure-Clip002.mp4",
        "Let's_Measure-Clip003.mp4",
        "Let's_Measure-Clip004.mp4",
        "Let's_Measure-Clip005.mp4",

        "Lunchroom_Manners-Clip001.mp4",
        "Lunchroom_Manners-Clip002.mp4",
        "Lunchroom_Manners-Clip003.mp4",

        "Manners_In_School-Clip001.mp4",
        "Manners_In_School-Clip002.mp4",
        "Manners_In_School-Clip003.mp4",

        "Masks_of_Grass-Clip001.mp4",
        "Masks_of_Grass-Clip002.mp4",

        "Munchers-Clip001.mp4",
        "Munchers-Clip002.mp4",
        "Munchers-Clip003.mp4",
        "Munchers-Clip004.mp4",

        "Ninja_Warlord-Clip001.mp4",
        "Ninja_Warlord-Clip002.mp4",
        "Ninja_Warlord-Clip003.mp4",
        "Ninja_Warlord-Clip004.mp4",
        "Ninja_Warlord-Clip005.mp4",

        "One_Got_Fat-Clip001.mp4",
        "One_Got_Fat-Clip002.mp4",
        "One_Got_Fat-Clip003.mp4",

        "Plan_9_From_Outer_Space-Clip001.mp4",
        "Plan_9_From_Outer_Space-Clip002.mp4",
        "Plan_9_From_Outer_Space-Clip003.mp4",
        "Plan_9_From_Outer_Space-Clip004.mp4",
        "Plan_9_From_Outer_Space-Clip005.mp4",
        "Plan_9_From_Outer_Space-Clip006.mp4",
        "Plan_9_From_Outer_Space-Clip007.mp4",
        "Plan_9_From_Outer_Space-Clip008.mp4",

        "Robo_Vampire-Clip001.mp4",
        "Robo_Vampire-Clip002.mp4",
        "Robo_Vampire-Clip003.mp4",
        "Robo_Vampire-Clip004.mp4",
        "Robo_Vampire-Clip005.mp4",
        "Robo_Vampire-Clip006.mp4",

        "Rollergator-Clip001.mp4",
        "Rollergator-Clip002.mp4",
        "Rollergator-Clip003.mp4",
        "Rollergator-Clip004.mp4",
        "Rollergator-Clip005.mp4",

        "Senior_Power-Clip001.mp4",
        "Senior_Power-Clip002.mp4",
        "Senior_Power-Clip003.mp4",
        "Senior_Power-Clip004.mp4",

        "Shake_Hands_With_Danger-Clip001.mp4",
        "Shake_Hands_With_Danger-Clip002.mp4",
        "Shake_Hands_With_Danger-Clip003.mp4",

        "She_Demons-Clip001.mp4",
        "She_Demons-Clip002.mp4",
        "She_Demons-Clip003.mp4",
        "She_Demons-Clip004.mp4",
        "She_Demons-Clip005.mp4",

        "Sherlock_Holmes_Dressed_To_Kill-Clip001.mp4",
        "Sherlock_Holmes_Dressed_To_Kill-Clip002.mp4",
        "Sherlock_Holmes_Dressed_To_Kill-Clip003.mp4",

        "Six_Murderous_Beliefs-Clip001.mp4",
        "Six_Murderous_Beliefs-Clip002.mp4",

        "Son_of_Hercules-Clip001.mp4",
        "Son_of_Hercules-Clip002.mp4",
        "Son_of_Hercules-Clip003.mp4",
        "Son_of_Hercules-Clip004.mp4",

        "Spiker-Clip001.mp4",
        "Spiker-Clip002.mp4",
        "Spiker-Clip003.mp4",
        "Spiker-Clip004.mp4",
        "Spiker-Clip005.mp4",

        "Storytelling_Can_You_Tell_It_In_Order-Clip001.mp4",
        "Storytelling_Can_You_Tell_It_In_Order-Clip002.mp4",
        "Storytelling_Can_You_Tell_It_In_Order-Clip003.mp4",

        "Study_Skills_Verbal_Communication-Clip001.mp4",
        "Study_Skills_Verbal_Communication-Clip002.mp4",
        "Study_Skills_Verbal_Communication-Clip003.mp4",
        "Study_Skills_Verbal_Communication-Clip004.mp4",

        "The_Boy_in_the_Plastic_Bubble-Clip001.mp4",
        "The_Boy_in_the_Plastic_Bubble-Clip002.mp4",
        "The_Boy_in_the_Plastic_Bubble-Clip003.mp4",
        "The_Boy_in_the_Plastic_Bubble-Clip004.mp4",

        "The_Calendar_How_To_Use_It-Clip001.mp4",
        "The_Calendar_How_To_Use_It-Clip002.mp4",
        "The_Calendar_How_To_Use_It-Clip003.mp4",

        "The_Last_Shark-Clip001.mp4",
        "The_Last_Shark-Clip002.mp4",
        "The_Last_Shark-Clip003.mp4",
        "The_Last_Shark-Clip004.mp4",

        "The_Magic_Sword-Clip001.mp4",
        "The_Magic_Sword-Clip002.mp4",
        "The_Magic_Sword-Clip003.mp4",

        "The_Most_Dangerous_Game-Clip001.mp4",
        "The_Most_Dangerous_Game-Clip002.mp4",
        "The_Most_Dangerous_Game-Clip003.mp4",

        "The_Talking_Car-Clip001.mp4",
        "The_Talking_Car-Clip002.mp4",
        "The_Talking_Car-Clip003.mp4",
        "The_Talking_Car-Clip004.mp4",
        "The_Talking_Car-Clip005.mp4",

        "The_Water_We_Drink-Clip001.mp4",
        "The_Water_We_Drink-Clip002.mp4",
        "The_Water_We_Drink-Clip003.mp4",
        "The_Water_We_Drink-Clip004.mp4",

        "Trucker's_Woman-Clip001.mp4",
        "Trucker's_Woman-Clip002.mp4",
        "Trucker's_Woman-Clip003.mp4",
        "Trucker's_Woman-Clip004.mp4",
        "Trucker's_Woman-Clip005.mp4",

        "Vacation_Days-Clip001.mp4",
        "Vacation_Days-Clip002.mp4",
        "Vacation_Days-Clip003.mp4",

        "Willie_Whistle-Clip001.mp4",
        "Willie_Whistle-Clip002.mp4",
        "Willie_Whistle-Clip003.mp4",
    };
    /// <summary>
    /// Version 1 set. For example, "Beaks-Clip001.mp4" passes CanUseClip for a minimum of 1 or
    /// higher but fails for a minimum of 0, because it is listed in ALL_CLIPS.
    /// </summary>
    private static HashSet<string> V1_CLIPS = new HashSet<string> {
        "Beaks-Clip001.mp4",
        "Beaks-Clip002.mp4",
        "Beaks-Clip003.mp4",
        "Beaks-Clip004.mp4",
        "Beaks-Clip005.mp4",

        "Bloody_Pit_of_Horror-Clip001.mp4",
        "Bloody_Pit_of_Horror-Clip002.mp4",
        "Bloody_Pit_of_Horror-Clip003.mp4",
        "Bloody_Pit_of_Horror-Clip004.mp4",
        "Bloody_Pit_of_Horror-Clip005.mp4",
        
        "Giant_From_The_Unknown-Clip001.mp4",
        "Giant_From_The_Unknown-Clip002.mp4",
        "Giant_From_The_Unknown-Clip003.mp4",
        "Giant_From_The_Unknown-Clip004.mp4",
        "Giant_From_The_Unknown-Clip005.mp4",
        "Giant_From_The_Unknown-Clip006.mp4",

        "Honor_and_Glory-Clip001.mp4",
        "Honor_and_Glory-Clip002.mp4",
        "Honor_and_Glory-Clip003.mp4",
        "Honor_and_Glory-Clip004.mp4",
        "Honor_and_Glory-Clip005.mp4",

        "How_To_Keep_A_Job-Clip001.mp4",
        "How_To_Keep_A_Job-Clip002.mp4",
        "How_To_Keep_A_Job-Clip003.mp4",
        "How_To_Keep_A_Job-Clip004.mp4",

        "In_Between-Clip001.mp4",
        "In_Between-Clip002.mp4",
        "In_Between-Clip003.mp4",

        "Magical_Disappearing_Money-Clip001.mp4",
        "Magical_Disappearing_Money-Clip002.mp4",
        "Magical_Disappearing_Money-Clip003.mp4",
        "Magical_Disappearing_Money-Clip004.mp4",

        "Planet_of_the_Dinosaurs-Clip001.mp4",
        "Planet_of_the_Dinosaurs-Clip002.mp4",
        "Planet_of_the_Dinosaurs-Clip003.mp4",

        "The_Wonderful_Land_of_Oz-Clip001.mp4",
        "The_Wonderful_Land_of_Oz-Clip002.mp4",
        "The_Wonderful_Land_of_Oz-Clip003.mp4",
        "The_Wonderful_Land_of_Oz-Clip004.mp4",
        "The_Wonderful_Land_of_Oz-Clip005.mp4",
        "The_Wonderful_Land_of_Oz-Clip006.mp4",

        "Velvet_Smooth-Clip001.mp4",
        "Velvet_Smooth-Clip002.mp4",
        "Velvet_Smooth-Clip003.mp4",
        "Velvet_Smooth-Clip004.mp4",
        "Velvet_Smooth-Clip005.mp4",
        "Velvet_Smooth-Clip006.mp4",
    };
    /// <summary>
    /// Version 2 set; GetClipPatchVersion returns 2 for these names because no other set lists
    /// them.
    /// </summary>
    private static HashSet<string> V2_CLIPS = new HashSet<string> {
        "A_Talking_Cat-Clip001.mp4",
        "A_Talking_Cat-Clip002.mp4",
        "A_Talking_Cat-Clip003.mp4",

        "Guy_From_Harlem-Clip001.mp4",
        "Guy_From_Harlem-Clip002.mp4",
        "Guy_From_Harlem-Clip003.mp4",

        "It's_Your_Accident-Clip001.mp4",
        "It's_Your_Accident-Clip002.mp4",
        "It's_Your_Accident-Clip003.mp4",

        "Life_in_a_Medieval_Town-Clip001.mp4",
        "Life_in_a_Medieval_Town-Clip002.mp4",
        "Life_in_a_Medieval_Town-Clip003.mp4",

        "Norman_Gives_a_Speech-Clip001.mp4",
        "Norman_Gives_a_Speech-Clip002.mp4",
        "Norman_Gives_a_Speech-Clip003.mp4",

        "Rhythmic_Ball_Skills-Clip001.mp4",
        "Rhythmic_Ball_Skills-Clip002.mp4",

        "Samurai_Cop-Clip001.mp4",
        "Samurai_Cop-Clip002.mp4",
        "Samurai_Cop-Clip003.mp4",

        "Setting_Up_A_Room-Clip001.mp4",
        "Setting_Up_A_Room-Clip002.mp4",
        "Setting_Up_A_Room-Clip003.mp4",
        "Setting_Up_A_Room-Clip004.mp4",

        "What_is_Nothing-Clip001.mp4",
        "What_is_Nothing-Clip002.mp4",
        "What_is_Nothing-Clip003.mp4",
    };
    /// <summary>
    /// Version 3 set. The five Santa_and_the_Ice_Cream_Bunny names here also appear in
    /// CHRISTMAS_CLIPS, so they satisfy CanUseClip from a minimum of 3 and match two keys in the
    /// version map.
    /// </summary>
    private static HashSet<string> V3_CLIPS = new HashSet<string> {
        "Batman_VS_Wizard-Clip001.mp4",
        "Batman_VS_Wizard-Clip002.mp4",
        "Batman_VS_Wizard-Clip003.mp4",

        "Birdemic-Clip001.mp4",
        "Birdemic-Clip002.mp4",
        "Birdemic-Clip003.mp4",

        "Miami_Connection-Clip001.mp4",
        "Miami_Connection-Clip002.mp4",
        "Miami_Connection-Clip003.mp4",

        "Parade_of_the_Aquatic_Champions-Clip001.mp4",
        "Parade_of_the_Aquatic_Champions-Clip002.mp4",
        "Parade_of_the_Aquatic_Champions-Clip003.mp4",

        "Reefer_Madness-Clip001.mp4",
        "Reefer_Madness-Clip002.mp4",
        "Reefer_Madness-Clip003.mp4",

        "ROTOR-Clip001.mp4",
        "ROTOR-Clip002.mp4",
        "ROTOR-Clip003.mp4",
        "ROTOR-Clip004.mp4",

        "Santa_and_the_Ice_Cream_Bunny-Clip001.mp4",
        "Santa_and_the_Ice_Cream_Bunny-Clip002.mp4",
        "Santa_and_the_Ice_Cream_Bunny-Clip003.mp4",
        "Santa_and_the_Ice_Cream_Bunny-Clip004.mp4",
        "Santa_and_the_Ice_Cream_Bunny-Clip005.mp4",

        "Suburban_Sasquatch-Clip001.mp4",
        "Suburban_Sasquatch-Clip002.mp4",
        "Suburban_Sasquatch-Clip003.mp4",

        "Taking_Care-Clip001.mp4",
        "Taking_Care-Clip002.mp4",
    };
    /// <summary>
    /// Version 4 set; no name here appears in any other set.
    /// </summary>
    private static HashSet<string> V4_CLIPS = new HashSet<string> {
        "Blood_Harvest-Clip001.mp4",
        "Blood_Harvest-Clip002.mp4",
        "Blood_Harvest-Clip003.mp4",
        "Blood_Harvest-Clip004.mp4",
        "Blood_Harvest-Clip005.mp4",

        "Blood_of_Fu_Manchu-Clip001.mp4",
        "Blood_of_Fu_Manchu-Clip002.mp4",
        "Blood_of_Fu_Manchu-Clip003.mp4",
        "Blood_of_Fu_Manchu-Clip004.mp4",
        "Blood_of_Fu_Manchu-Clip005.mp4",

        "Escape_From_The_Bronx-Clip001.mp4",
        "Escape_From_The_Bronx-Clip002.mp4",
        "Escape_From_The_Bronx-Clip003.mp4",
        "Escape_From_The_Bronx-Clip004.mp4",
        "Escape_From_The_Bronx-Clip005.mp4",

        "Mikey-Clip001.mp4",
        "Mikey-Clip002.mp4",
        "Mikey-Clip003.mp4",
        "Mikey-Clip004.mp4",
        "Mikey-Clip005.mp4",

        "Split_Second-Clip001.mp4",
        "Split_Second-Clip002.mp4",
        "Split_Second-Clip003.mp4",
        "Split_Second-Clip004.mp4",
        "Split_Second-Clip005.mp4",
    };
    /// <summary>
    /// Version 5 set. Its names use an underscore before "Clip" rather than a hyphen, and every one
    /// of them is repeated in CHRISTMAS_CLIPS, so each matches both key 5 and key 6.
    /// </summary>
    private static HashSet<string> V5_CLIPS = new HashSet<string> {
        "A_Christmas_Carol_Coronet_Clip001.mp4",
        "A_Christmas_Dream_Clip001.mp4",
        "A_Song_For_Santa_Clip001.mp4",
        "A_Visit_To_Santa_Clip001.mp4",
        "Alias_St_Nick_Clip001.mp4",
        "Alias_St_Nick_Clip002.mp4",
        "At_Your_Fingertips_Sugar_And_Spice_Clip001.mp4",
        "Baby_Of_The_Bride_Clip001.mp4",
        "Baby_Of_The_Bride_Clip002.mp4",
        "Banks_The_Money_Movers_Clip001.mp4",
        "Beyond_Christmas_Clip001.mp4",
        "Carving_Magic_Clip001.mp4",
        "Christmas_On_Grandfathers_Farm_Clip001.mp4",
        "Christmas_Toyshop_Clip001.mp4",
        "December_Holidays_Clip001.mp4",
        "Father_Frost_Clip001.mp4",
        "Father_Frost_Clip002.mp4",
        "Frosty_The_Snowman_Clip001.mp4",
        "Gifts_From_The_Air_Clip001.mp4",
        "I_Believe_in_Santa_Claus_Clip001.mp4",
        "I_Believe_in_Santa_Claus_Clip002.mp4",
        "Its_A_Wonderful_Life_Clip001.mp4",
        "Its_A_Wonderful_Life_Clip002.mp4",
        "Jack_Frost_Clip001.mp4",
        "Jack_Frost_Clip002.mp4",
        "Magic_Christmas_Tree_Clip001.mp4",
        "Magic_Christmas_Tree_Clip002.mp4",
        "Nestor_The_Long_Eared_Christmas_Donkey_Clip001.mp4",
        "Nestor_The_Long_Eared_Christmas_Donkey_Clip002.mp4",
        "Rudolph_Clip001.mp4",
        "Rudolph_Clip002.mp4",
        "Santa_And_The_Fairy_Snow_Queen_Clip001.mp4",
        "Santa_Claus_And_His_Helpers_Clip001.mp4",
        "Santa_Claus_Clip001.mp4",
        "Santa_Claus_Clip002.mp4",
        "Santa_Claus_Clip003.mp4",
        "Santa_Claus_Conquers_The_Martians_Clip001.mp4",
        "Santa_Claus_Conquers_The_Martians_Clip002.mp4",
        "Santa_Claus_Punch_And_Judy_Clip001.mp4",
        "Santas_Enchanted_Village_Clip001.mp4",
        "Santas_Magic_Kingdom_Clip001.mp4",
        "Santas_Spaceship_Clip001.mp4",
        "Santas_Summer_House_Clip001.mp4",
        "Santas_Summer_House_Clip002.mp4",
        "Shoemaker_And_The_Elves_Clip001.mp4",
        "Spunky_The_Snowman_Clip001.mp4",
        "The_Blessed_Midnight_Clip001.mp4",
        "The_Little_King_Christmas_Night_Clip001.mp4",
        "Toyland_Clip001.mp4",
        "Yes_Virginia_There_Is_A_Santa_Claus_Clip001.mp4",
    };
    /// <summary>
    /// Registered as version 6 in VERSION_LOOKUP, and the only public set. It holds every V5_CLIPS
    /// name plus the five Santa_and_the_Ice_Cream_Bunny clips from V3_CLIPS. Because Init copies it
    /// into ALL_CLIPS, names added here afterwards reach VERSION_LOOKUP but not ALL_CLIPS.
    /// </summary>
    public static HashSet<string> CHRISTMAS_CLIPS = new HashSet<string> {
        "A_Christmas_Carol_Coronet_Clip001.mp4",
        "A_Christmas_Dream_Clip001.mp4",
        "A_Song_For_Santa_Clip001.mp4",
        "A_Visit_To_Santa_Clip001.mp4",
        "Alias_St_Nick_Clip001.mp4",
        "Alias_St_Nick_Clip002.mp4",
        "At_Your_Fingertips_Sugar_And_Spice_Clip001.mp4",
        "Baby_Of_The_Bride_Clip001.mp4",
        "Baby_Of_The_Bride_Clip002.mp4",
        "Banks_The_Money_Movers_Clip001.mp4",
        "Beyond_Christmas_Clip001.mp4",
        "Carving_Magic_Clip001.mp4",
        "Christmas_On_Grandfathers_Farm_Clip001.mp4",
        "Christmas_Toyshop_Clip001.mp4",
        "December_Holidays_Clip001.mp4",
        "Father_Frost_Clip001.mp4",
        "Father_Frost_Clip002.mp4",
        "Frosty_The_Snowman_Clip001.mp4",
        "Gifts_From_The_Air_Clip001.mp4",
        "I_Believe_in_Santa_Claus_Clip001.mp4",
        "I_Believe_in_Santa_Claus_Clip002.mp4",
        "Its_A_Wonderful_Life_Clip001.mp4",
        "Its_A_Wonderful_Life_Clip002.mp4",
        "Jack_Frost_Clip001.mp4",
        "Jack_Frost_Clip002.mp4",
        "Magic_Christmas_Tree_Clip001.mp4",
        "Magic_Christmas_Tree_Clip002.mp4",
        "Nestor_The_Long_Eared_Christmas_Donkey_Clip001.mp4",
        "Nestor_The_Long_Eared_Christmas_Donkey_Clip002.mp4",
        "Rudolph_Clip001.mp4",
        "Rudolph_Clip002.mp4",
        "Santa_And_The_Fairy_Snow_Queen_Clip001.mp4",
        "Santa_Claus_And_His_Helpers_Clip001.mp4",
        "Santa_Claus_Clip001.mp4",
        "Santa_Claus_Clip002.mp4",
        "Santa_Claus_Clip003.mp4",
        "Santa_Claus_Conquers_The_Martians_Clip001.mp4",
        "Santa_Claus_Conquers_The_Martians_Clip002.mp4",
        "Santa_Claus_Punch_And_Judy_Clip001.mp4",
        "Santas_Enchanted_Village_Clip001.mp4",
        "Santas_Magic_Kingdom_Clip001.mp4",
        "Santas_Spaceship_Clip001.mp4",
        "Santas_Summer_House_Clip001.mp4",
        "Santas_Summer_House_Clip002.mp4",
        "Shoemaker_And_The_Elves_Clip001.mp4",
        "Spunky_The_Snowman_Clip001.mp4",
        "The_Blessed_Midnight_Clip001.mp4",
        "The_Little_King_Christmas_Night_Clip001.mp4",
        "Toyland_Clip001.mp4",
        "Yes_Virginia_There_Is_A_Santa_Claus_Clip001.mp4",
        "Santa_and_the_Ice_Cream_Bunny-Clip001.mp4",
        "Santa_and_the_Ice_Cream_Bunny-Clip002.mp4",
        "Santa_and_the_Ice_Cream_Bunny-Clip003.mp4",
        "Santa_and_the_Ice_Cream_Bunny-Clip004.mp4",
        "Santa_and_the_Ice_Cream_Bunny-Clip005.mp4",
    };
    /// <summary>
    /// Version 7 set, registered right after CHRISTMAS_CLIPS at key 6.
    /// </summary>
    private static HashSet<string> V7_CLIPS = new HashSet<string> {
        "In_the_Line_of_Duty_2-Clip001.mp4",
        "In_the_Line_of_Duty_2-Clip002.mp4",
        "In_the_Line_of_Duty_2-Clip003.mp4",
        "In_the_Line_of_Duty_2-Clip004.mp4",
        "In_the_Line_of_Duty_2-Clip005.mp4",

        "Project_Eliminator-Clip001.mp4",
        "Project_Eliminator-Clip002.mp4",
        "Project_Eliminator-Clip003.mp4",
        "Project_Eliminator-Clip005.mp4",

        "Robot_Monster-Clip001.mp4",
        "Robot_Monster-Clip002.mp4",
        "Robot_Monster-Clip003.mp4",
        "Robot_Monster-Clip004.mp4",
        "Robot_Monster-Clip005.mp4",

        "Street_Law-Clip001.mp4",
        "Street_Law-Clip002.mp4",
        "Street_Law-Clip003.mp4",
        "Street_Law-Clip004.mp4",
        "Street_Law-Clip005.mp4"
    };
    /// <summary>
    /// Version 8 set, matching CURRENT_CLIP_VERSION, and so the first version
    /// EnsureMostRecentInCurrentGame checks.
    /// </summary>
    private static HashSet<string> V8_CLIPS = new HashSet<string> {
    "Adventures_of_Captain_Marvel_6_Lens_of_Death-Clip001.mp4",
    "Adventures_of_Captain_Marvel_6_Lens_of_Death-Clip002.mp4",
    "Adventures_of_Captain_Marvel_7_Human_Targets-Clip001.mp4",
    "Adventures_of_Captain_Marvel_7_Human_Targets-Clip002.mp4",
    "Adventures_of_Captain_Marvel_7_Human_Targets-Clip003.mp4",
    "Adventures_of_Captain_Marvel_7_Human_Targets-Clip004.mp4",

    "Are_You_Listening-Clip001.mp4",
    "Are_You_Listening-Clip002.mp4",

    "BOG-Clip001.mp4",
    "BOG-Clip002.mp4",
    "BOG-Clip003.mp4",
    "BOG-Clip004.mp4",

    "Creating_Rem_Lezar-Clip001.mp4",
    "Creating_Rem_Lezar-Clip002.mp4",
    "Creating_Rem_Lezar-Clip003.mp4",
    "Creating_Rem_Lezar-Clip004.mp4",

    "Demon_Island-Clip001.mp4",
    "Demon_Island-Clip002.mp4",
    "Demon_Island-Clip003.mp4",
    "Demon_Island-Clip004.mp4",

    "Ember_Days-Clip001.mp4",
    "Ember_Days-Clip002.mp4",
    "Ember_Days-Clip003.mp4",

    "Gumby_The_Glob_and_The_Groobee-Clip001.mp4",
    "Gumby_The_Glob_and_The_Groobee-Clip002.mp4",
    "Gumby_The_Glob_and_The_Groobee-Clip003.mp4",

    "Hansel_and_Gretel-Clip001.mp4",
    "Hansel_and_Gretel-Clip002.mp4",
    "Hansel_and_Gretel-Clip003.mp4",

    "Point_Break-Clip001.mp4",
    "Point_Break-Clip002.mp4",
    "Point_Break-Clip003.mp4",
    "Point_Break-Clip004.mp4",
    "Point_Break-Clip005.mp4",

    "RAD-Clip001.mp4",
    "RAD-Clip002.mp4",
    "RAD-Clip003.mp4",
    "RAD-Clip004.mp4",
    "RAD-Clip005.mp4",

    "Robocop_Episode1-Clip001.mp4",
    "Robocop_Episode1-Clip002.mp4",
    "Robocop_Episode1-Clip003.mp4",

    "Spy_High-Clip001.mp4",
    "Spy_High-Clip002.mp4",
    "Spy_High-Clip003.mp4",
    "Spy_High-Clip004.mp4",
    "Spy_High-Clip005.mp4",

    "Steamboat_Willie-Clip001.mp4",
    "Steamboat_Willie-Clip002.mp4",

    "The_Amazing_Bulk-Clip001.mp4",
    "The_Amazing_Bulk-Clip002.mp4",
    "The_Amazing_Bulk-Clip003.mp4",
    "The_Amazing_Bulk-Clip004.mp4",
    "The_Amazing_Bulk-Clip005.mp4",

    "The_Little_Mermaid-Clip001.mp4",
    "The_Little_Mermaid-Clip002.mp4",
    "The_Little_Mermaid-Clip003.mp4",
    "The_Little_Mermaid-Clip004.mp4",
    "The_Little_Mermaid-Clip005.mp4",

    "The_Paradise_Motel-Clip001.mp4",
    "The_Paradise_Motel-Clip002.mp4",
    "The_Paradise_Motel-Clip003.mp4",
};


    /// <summary>
    /// Every construction calls Init, but only the first one builds anything; the indexes are
    /// static, so all instances share them.
    /// </summary>
    public VideoClipPatchHelper () {
        this.Init();
    }
    /// <summary>
    /// Builds ALL_CLIPS and VERSION_LOOKUP from the hard-coded sets. A new version set must be
    /// added both to the union list and to the dictionary, under a key equal to its version, for
    /// all three public methods to see it consistently.
    /// </summary>
    private void Init () {
        // ALL_CLIPS doubles as the initialised flag, so later instances skip the rebuild and keep
        // the indexes from the first one.
        if (ALL_CLIPS != null) {return;}
        // Names are first gathered into a list, which keeps duplicates such as the V5_CLIPS
        // entries repeated in CHRISTMAS_CLIPS; the HashSet built below drops them.
        List<string> allClips = new List<string>();
        allClips.AddRange(V0_CLIPS);
        allClips.AddRange(V1_CLIPS);
        allClips.AddRange(V2_CLIPS);
        allClips.AddRange(V3_CLIPS);
        allClips.AddRange(V4_CLIPS);
        allClips.AddRange(V5_CLIPS);
        allClips.AddRange(CHRISTMAS_CLIPS);
        allClips.AddRange(V7_CLIPS);
        allClips.AddRange(V8_CLIPS);
        // The HashSet copies the names, so ALL_CLIPS does not track later edits to the source
        // sets.
        ALL_CLIPS = new HashSet<string>(allClips);
        // Keys must run from 0 without gaps, because CanUseClip indexes every key from 0 up to its
        // minimum and the indexer throws KeyNotFoundException on a missing key.
        VERSION_LOOKUP = new Dictionary<int, HashSet<string>> {
            { 0, V0_CLIPS },
            { 1, V1_CLIPS },
            { 2, V2_CLIPS },
            { 3, V3_CLIPS },
            { 4, V4_CLIPS },
            { 5, V5_CLIPS },
            { 6, CHRISTMAS_CLIPS },
            { 7, V7_CLIPS },
            { 8, V8_CLIPS },
        };
    }
    
    /// <summary>
    /// Returns whether a clip may be used when allowed content goes up to minPatchVersion. A
    /// catalogued clip is allowed only if some set with key 0 through minPatchVersion lists it,
    /// while names in no set are always allowed. For example, with 2, "Beaks-Clip001.mp4" (version
    /// 1) gives true, "Birdemic-Clip001.mp4" (version 3 only) gives false, and a name in no set
    /// gives true. A negative minimum skips the loop, so only uncatalogued names pass.
    /// </summary>
    public bool CanUseClip (int? minPatchVersion, string clip) {
        if (!minPatchVersion.HasValue) { return true; } // If no patch version, return T
        // The int? comparison always has a value here because of the null check above. A minimum
        // above CURRENT_CLIP_VERSION reaches a key absent from VERSION_LOOKUP, and the indexer
        // then throws KeyNotFoundException.
        for (int i = 0; i <= minPatchVersion; i++) { // Iterate thru version lookups
            if (VERSION_LOOKUP[i].Contains(clip)) { return true; } // if the clip is found in this version, or below, then return T
        }
        // For example, a version 8 clip checked with a minimum of 7 is in ALL_CLIPS, so it gives
        // false here.
        return !ALL_CLIPS.Contains(clip); // clip not approved for use, so return F. But if the clip also is not in ALL_CLIPS, then its a base game clip, so return T
    }

    /// <summary>
    /// Reorders the list in place. For each version from CURRENT_CLIP_VERSION down to 1, the
    /// earliest clip of that version moves to the front, newest version first, and the remaining
    /// clips keep their relative order behind them. For example, [V0a, V3x, V1y, V3z, V0b] picks
    /// V3x and then V1y, and becomes [V3x, V1y, V0a, V3z, V0b].
    /// </summary>
    public void EnsureMostRecentInCurrentGame (List<string> clips) {
        // Lists with fewer than 3 entries return before any lookup and stay unchanged; the count
        // includes any repeated names.
        if (clips.Count < 3) { return; }
        // Receives at most one pick per version scanned, in descending version order, and that
        // order becomes the order at the front of the list.
        List<string> mostRecentClips = new List<string>();
        for (int i = CURRENT_CLIP_VERSION; i > 0; i--) { // ignore the base game version of 0
            // Scanning from index 0 and breaking on the first match picks the earliest clip of
            // this version, so later clips of the same version stay where they are.
            for (int j = 0; j < clips.Count; j++){
                // ContainsKey skips any version between 1 and CURRENT_CLIP_VERSION that has no
                // set. A clip listed under two keys, such as a V5_CLIPS name that is also in
                // CHRISTMAS_CLIPS, can be picked once for each key.
                if (VERSION_LOOKUP.ContainsKey(i) && VERSION_LOOKUP[i].Contains(clips[j])) {
                    mostRecentClips.Add(clips[j]);
                    break;
                }
            }
        }
        // Each pick is taken out and put back at index i, building the front of the list in pick
        // order. Trace: picks [V3x, V1y] on [V0a, V3x, V1y] give [V3x, V0a, V1y] after the first
        // step and [V3x, V1y, V0a] after the second.
        for (int i = 0; i < mostRecentClips.Count; i++) {
            string c = mostRecentClips[i];
            // Remove takes out the first equal string and Insert puts it back at position i, so
            // the list length never changes.
            clips.Remove(c);
            clips.Insert(i, c);
        }
    }

    /// <summary>
    /// Returns the version key whose set lists the clip, or null for names outside the catalogue. A
    /// name listed in two sets, such as a V5_CLIPS entry that is also in CHRISTMAS_CLIPS, or a
    /// Santa_and_the_Ice_Cream_Bunny clip in both V3_CLIPS and CHRISTMAS_CLIPS, gets whichever
    /// matching key the dictionary enumerates first.
    /// </summary>
    public int? GetClipPatchVersion (string clip) {
        // Checking ALL_CLIPS first lets an unknown name return null without scanning every set.
        if (!ALL_CLIPS.Contains(clip)) { return null; }
        foreach (int i in VERSION_LOOKUP.Keys) {
            if (VERSION_LOOKUP[i].Contains(clip)) { return i; }
        }
        // Reached only when a name in ALL_CLIPS is no longer listed in any set, which can happen
        // only if a set changed after Init made its copy.
        return null;
    }
}
