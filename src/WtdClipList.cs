/*
 * Answers whether a clip file name belongs to a fixed set of clip names. IsWtdClip strips the text
 * after the last dot, lowercases the rest and looks it up in a static set built from a literal
 * list. Any name that cannot be cut this way, including null and names without a dot, is reported
 * as not in the set.
 */
using System.Collections.Generic;

public class WtdClipList
{
    /// <summary>
    /// Entries are stored without a file extension and compared with the default ordinal,
    /// case-sensitive string comparer, so only lowercase entries can ever match the lowercased
    /// input. Some entries contain dots of their own, which is why lookups cut the extension at the
    /// last dot only. The collection initializer calls Add, so a repeated entry would be kept once
    /// rather than throwing.
    /// </summary>
    private static HashSet<string> wtdClips = new HashSet<string>
        {
            "americangirl_1","americangirl_2","asboysgrow_01","asboysgrow_02","asboysgrow_03","asboysgrow_04","asboysgrow_05","atwarwiththearmy_0_15_30","battleoftheworlds_0_03_08","battleoftheworlds_0_03_49",
            "battleoftheworlds_0_05_12","battleoftheworlds_0_06_00","battleoftheworlds_0_06_18","battleoftheworlds_0_13_50","battleoftheworlds_0_22_52","battleoftheworlds_0_24_36","battleoftheworlds_0_26_32",
            "battleoftheworlds_1_06_33","battleoftheworlds_1_07_16","battleoftheworlds_1_08_25","brainthatwouldntdie_0_02_30","brainthatwouldntdie_0_02_39","brainthatwouldntdie_0_04_33","brainthatwouldntdie_0_06_23",
            "brainthatwouldntdie_0_20_12","censorship_00-m-6.3","cheating_1","cheating_2","cheating_3","cheating_4","cheating_5","cheating_6","cheating_7","choosing_1","choosing_2","choosing_3","choosing_4",
            "choosing_5","cindygoestoaparty_01_02","cindygoestoaparty_01_53","cindygoestoaparty_30_16","cityofthedead_0_03_50","cityofthedead_0_06_26","cityofthedead_0_06_56","cityofthedead_0_08_06",
            "cityofthedead_0_28_34","cityofthedead_0_41_11","cityofthedead_0_46_22","cityofthedead_1_04_37","cityofthedead_1_05_12","cityofthedead_1_05_25","cosmos_war_of_the_planets_0_06_23",
            "cosmos_war_of_the_planets_0_10_56","cosmos_war_of_the_planets_0_17_44","cosmos_war_of_the_planets_0_21_35","cosmos_war_of_the_planets_0_27_31","cosmos_war_of_the_planets_0_30_34",
            "cosmos_war_of_the_planets_0_30_52","cosmos_war_of_the_planets_0_31_59","cosmos_war_of_the_planets_0_49_59","cosmos_war_of_the_planets_0_52_49","cosmos_war_of_the_planets_0_52_57",
            "cosmos_war_of_the_planets_0_53_30","cosmos_war_of_the_planets_0_53_53","cosmos_war_of_the_planets_0_54_21","cosmos_war_of_the_planets_1_05_07","cosmos_war_of_the_planets_1_06_53",
            "cosmos_war_of_the_planets_1_11_25","cosmos_war_of_the_planets_1_16_52","datewithyourfamily_0_03_41","datingdo1949_0_54_27","datingdo1949_01_36_10","datingdo1949_02_00_07","datingdo1949_05_05_06",
            "datingdo1949_06_31_16","dontbeasucker_1","dontbeasucker_2","dressedtokill_0_02_35-m-7.2","dressedtokill_0_03_55-m-3.7","dressedtokill_0_04_27-m-1.75","dressedtokill_0_05_10-m-3.1",
            "dressedtokill_0_06_12-m-1.5","dressedtokill_0_07_34-m-3.55","dressedtokill_0_10_56-m-3.9","dressedtokill_0_11_22-m-2.25","dressedtokill_0_11_51-m-2.35","dressedtokill_0_12_11-m-3",
            "dressedtokill_0_15_29-m-4.25","dressedtokill_0_18_14-f-2.1","dressedtokill_0_18_17-m-3.42","dressedtokill_0_22_58-m-2.78","dressedtokill_0_25_51-m-2.46","dressedtokill_0_27_20-m-1.05",
            "dressedtokill_0_27_34-m-4.53","dressedtokill_0_29_00-m-4","dressedtokill_0_30_23-m-1.86-4.6","dressedtokill_0_31_22-f-3.7","dressedtokill_0_31_34-f-2.4-4.1","dressedtokill_0_36_41-m-2.3",
            "dressedtokill_0_47_15-f-4.1-7.88","dressedtokill_0_54_51-m-3.3","dressedtokill_0_55_50-m-3.9","dressedtokill_1_01_26-m-3.9","dressedtokill_1_05_36-m-4.1","duckandcover_06_00",
            "eathealty_00-m-2.33-4.84","eathealty_00-m-3.4-7.5","eathealty_00-m-5.0","eathealty_00-m-5.16-7.8","exercise1949_1","exercise1949_2","exercise1949_3","farmsafety_1","farmsafety_2","farmsafety_3",
            "farmsafety_4","folgers_00-m-4.2","freedomhighway_00-m-2.4-5.8","freedomhighway_00-m-4.8","fromthefarm_00-m-2.0","fromthefarm_00-m-2.9-6.24","fromthefarm_00-m-6.6",
            "habitpat_2","horrorexpress_0_05_54-m-3.68","horrorexpress_0_06_03-m-1.70-3.8","horrorexpress_0_10_26-m-4.56","horrorexpress_0_13_43-m-3.44","horrorexpress_0_15_00-f-5.59",
            "horrorexpress_0_32_09","horrorsoftheredplanet_02_39_22","horrorsoftheredplanet_51_41_06","horrorsoftheredplanet_52_05_18","horrorsoftheredplanet_55_13_05","horrorsoftheredplanet_57_58_07",
            "houseonhauntedhill_0_01_26-m-6.65","houseonhauntedhill_0_03_11","houseonhauntedhill_0_06_32-m-5.65","houseonhauntedhill_0_13_13-m-5.2","houseonhauntedhill_0_13_35-m-3.6",
            "houseonhauntedhill_0_13_48-m-6.45","houseonhauntedhill_0_13_58-m-8.2","houseonhauntedhill_0_18_01-m-7","houseonhauntedhill_0_18_57-f-3.9","houseonhauntedhill_0_20_59-f-3.5",
            "houseonhauntedhill_0_21_33-m-6.05","houseonhauntedhill_0_27_28-f-7.85","houseonhauntedhill_0_27_56-f-4.12-10.5","houseonhauntedhill_0_29_13-m-5.5","houseonhauntedhill_0_31_24-f-4.73-9",
            "houseonhauntedhill_0_34_10-m-4.41-7.4","houseonhauntedhill_0_35_58","houseonhauntedhill_0_37_20-f-3.85","houseonhauntedhill_0_37_34-m-5.2","houseonhauntedhill_0_40_37-f-4.9-11.6",
            "houseonhauntedhill_0_47_15-m-4.50","houseonhauntedhill_0_49_16-f-3.5","houseonhauntedhill_0_50_42-m-8.35","houseonhauntedhill_0_51_28","houseonhauntedhill_0_52_47-m-2.85-4.9",
            "houseonhauntedhill_1_02_50","houseonhauntedhill_1_05_43","houseonhauntedhill_1_12_12-m-4.25","howdoyou_1","howdoyou_2","howdoyou_3","howdoyou_4","howdoyou_5","howdoyou_6","howdoyou_7",
            "impact66_1","impact66_2","impact66_3","impact66_4","impact66_5","impact66_7","inourhands_1","inourhands_2","inourhands_3","inourhands_4","inourhands_5","inourhands_6","inourhands_7",
            "jessejamesmeetsfrankensteinsdaughter1966_0_02_26-f-6.6-8.6","jessejamesmeetsfrankensteinsdaughter1966_0_02_53-f-4.28","jessejamesmeetsfrankensteinsdaughter1966_0_03_15-f-2.61",
            "jessejamesmeetsfrankensteinsdaughter1966_0_03_38-f-3.06","jessejamesmeetsfrankensteinsdaughter1966_0_06_39-f-5.4","jessejamesmeetsfrankensteinsdaughter1966_0_07_54-f-4",
            "jessejamesmeetsfrankensteinsdaughter1966_0_08_05-f-2.15","jessejamesmeetsfrankensteinsdaughter1966_0_08_33-f-5.6","jessejamesmeetsfrankensteinsdaughter1966_0_08_48-m-4.95",
            "jessejamesmeetsfrankensteinsdaughter1966_0_09_08-f-4.95","jessejamesmeetsfrankensteinsdaughter1966_0_10_45-f-3.2","jessejamesmeetsfrankensteinsdaughter1966_0_13_03-m-3.52",
            "jessejamesmeetsfrankensteinsdaughter1966_0_13_13-m-2.24","jessejamesmeetsfrankensteinsdaughter1966_0_14_45-m-2.90","jessejamesmeetsfrankensteinsdaughter1966_0_17_56-m-6.3",
            "jessejamesmeetsfrankensteinsdaughter1966_0_20_16-m-4","jessejamesmeetsfrankensteinsdaughter1966_0_28_10-m-2.9","jessejamesmeetsfrankensteinsdaughter1966_0_39_11-m-4.3",
            "jessejamesmeetsfrankensteinsdaughter1966_0_45_54-f-6.5","jessejamesmeetsfrankensteinsdaughter1966_0_46_45-f-2.07","jessejamesmeetsfrankensteinsdaughter1966_0_49_22-f-6.08",
            "jessejamesmeetsfrankensteinsdaughter1966_0_50_34-f-6.165","jessejamesmeetsfrankensteinsdaughter1966_0_50_43-f-1.98","jessejamesmeetsfrankensteinsdaughter1966_0_52_04-f-5.13",
            "jessejamesmeetsfrankensteinsdaughter1966_0_52_49-m-3.38","jessejamesmeetsfrankensteinsdaughter1966_0_54_39-f-7.25","jessejamesmeetsfrankensteinsdaughter1966_0_55_04-f-4.78",
            "jessejamesmeetsfrankensteinsdaughter1966_0_56_25-f-3.89","jessejamesmeetsfrankensteinsdaughter1966_0_56_55-f-4.45","jessejamesmeetsfrankensteinsdaughter1966_1_00_29-m-3.94",
            "jessejamesmeetsfrankensteinsdaughter1966_1_07_12-m-4.38","jessejamesmeetsfrankensteinsdaughter1966_1_07_50-m-4.49","jessejamesmeetsfrankensteinsdaughter1966_1_08_29-m-1.34",
            "jessejamesmeetsfrankensteinsdaughter1966_1_09_56-m-4.72","jessejamesmeetsfrankensteinsdaughter1966_1_10_16-m-6.1","jessejamesmeetsfrankensteinsdaughter1966_1_11_17-f-3.1",
            "jessejamesmeetsfrankensteinsdaughter1966_1_11_34-f-3.57","jessejamesmeetsfrankensteinsdaughter1966_1_12_01-f-4.3","jessejamesmeetsfrankensteinsdaughter1966_1_13_39-m-4.72",
            "jessejamesmeetsfrankensteinsdaughter1966_1_15_16-f-2.45","jessejamesmeetsfrankensteinsdaughter1966_1_16_58-m-3.04","junglebook_0_02_37-f-3.46","killersfromspace_0_06_52",
            "killersfromspace_0_07_12","killersfromspace_0_08_50","killersfromspace_0_10_31","killersfromspace_0_13_54","killersfromspace_0_25_38","killersfromspace_0_25_51",
            "killersfromspace_0_35_58","killersfromspace_0_37_12","killersfromspace_0_38_19","killersfromspace_0_57_57","killersfromspace_1_02_12","maintaingclassroom_00-m-6.6",
            "makingbo1947_0_57_02","mannersinschool_00-m-4.56","mannersinschool_00-m-6.3","mclintock_0_02_52","mclintock_0_03_08","mclintock_0_10_32","mclintock_0_45_53",
            "miracleofthecan_1","miracleofthecan_10","miracleofthecan_11","miracleofthecan_12","miracleofthecan_13","miracleofthecan_14","miracleofthecan_15","miracleofthecan_16","miracleofthecan_17",
            "miracleofthecan_18","miracleofthecan_19","miracleofthecan_2","miracleofthecan_3","miracleofthecan_4","miracleofthecan_5","miracleofthecan_7","miracleofthecan_8","miracleofthecan_9","mushnmilk_03_04",
            "narcotic1967_00-m-4.00","nightofthelivingdead_0_2_43-m-2.8","nightofthelivingdead_0_2_56-m-2","nightofthelivingdead_0_21_22-m-5.2","nightofthelivingdead_0_24_21-m-4.8-9.8",
            "nightofthelivingdead_0_29_24-f-2.8-5.4","nightofthelivingdead_0_30_01-f-2.84","nightofthelivingdead_0_32_08-m-4.15","nightofthelivingdead_0_32_28-m-3.53","nightofthelivingdead_0_47_40-m-3.9-6.3",
            "nightofthelivingdead_0_5_42","nightofthelivingdead_0_50_31-m-5.5","nightofthelivingdead_0_50_47-m-5.0","nightofthelivingdead_0_56_38-m-7.8","nightofthelivingdead_0_56_50-m-5.7",
            "nightofthelivingdead_0_6_08-m-2.6-5.8","nightofthelivingdead_1_0_51","nightofthelivingdead_1_01_33-m-5.6","nightofthelivingdead_1_02_27","nightofthelivingdead_1_04_56-m-5.2",
            "nightofthelivingdead_1_18_21","nightofthelivingdead_1_18_45-m-3.37","nightofthelivingdead_1_19_50","nightofthelivingdead_1_21_15-m-2.9","ourshrinkingworld_1","physical_1",
            "rca_00-m-3.09","santafetrail_0_07_39","santafetrail_0_07_48","santafetrail_0_07_52","santafetrail_0_15_38","scarletstreet_0_03_26","scarletstreet_0_07_03",
            "scarletstreet_0_07_13","scarletstreet_0_10_32","scarletstreet_0_11_52","scarletstreet_0_16_09","scarletstreet_0_24_33","scarletstreet_0_33_02","stopdriv1959_0_59_18",
            "stopdriv1959_01_25_10","stopdriv1959_08_18_20","summerof63_1","summerof63_2","summerof63_3","summerof63_4","summerof63_5","summerof63_6","swinginsix_1","teenagersfromouterspace_0_07_13-m-4.67",
            "teenagersfromouterspace_0_16_09-m-6.5","teenagersfromouterspace_0_17_21-m-6.34","teenagersfromouterspace_0_21_00-m-4.37","teenagersfromouterspace_0_21_17-f-3.22","teenagersfromouterspace_0_22_16-m-3.67","teenagersfromouterspace_0_25_21-f-3.06","teenagersfromouterspace_0_26_28-m-5.26","teenagersfromouterspace_0_29_49-f-5.5","teenagersfromouterspace_0_30_36-m-5.7","teenagersfromouterspace_0_33_33-m-4.3","teenagersfromouterspace_0_34_22-m-2.45","teenagersfromouterspace_0_34_43-f-3.38","teenagersfromouterspace_0_39_54-m-3.26","teenagersfromouterspace_0_48_06-m-4.8","teenagersfromouterspace_0_48_52-m-4.82",
            "teenagersfromouterspace_0_50_48-m-3.3-4.6","teenagersfromouterspace_0_53_55-m-4.74","teenagersfromouterspace_0_54_52-m-4.2","teenagersfromouterspace_0_56_11-m-2.40-4.65","teenagersfromouterspace_0_56_23-m-4.87","teenagersfromouterspace_1_02_45-f-5.85","teenagersfromouterspace_1_03_12-m-4.5","teenagersfromouterspace_1_06_48-m-2.18-7.4","teenagersfromouterspace_1_07_19-m-4.00","teenagersfromouterspace_1_10_19-f-4","teenagersfromouterspace_1_13_45-f-3.77","teenagersfromouterspace_1_17_51-m-2.6","teenagersfromouterspace_1_21_22-m-3.6","teenagezombies_0_02_02","teenagezombies_0_12_47","teenagezombies_0_13_22","teenagezombies_0_14_01","thegreatrights_1","thestranger_0_39_12","thestranger_0_39_37","theterror_0_15_26-m-2.75-6.2","theterror_0_15_36-m-5.4","theterror_0_16_31","theterror_0_20_22-m-3.7","theterror_0_21_38-m-6-9.7","theterror_0_25_39-m-8.7","theterror_0_31_15-m-3","theterror_0_32_22-m-4.6","theterror_0_33_24-m-2.45","theterror_0_34_24-m-7.3","theterror_0_36_02-m-5.1","theterror_0_36_18-m-1.79-5.8","theterror_0_36_39","theterror_0_41_14-m-7.8","theterror_0_42_35-m-3.6","theterror_0_48_37-m-7.2","theterror_1_0_44-f-8.9","theterror_1_1_58-m-5.85","theterror_1_8_20-f-0.7-3.4",
            "thischar1950_03_19_15","timepullsthetrigger_1","timepullsthetrigger_2","timepullsthetrigger_3","toldbytooth_00-m-5.0","voyagetotheplanetofprehistoricwomen_0_17_13-m-2.4","voyagetotheplanetofprehistoricwomen_0_27_57-m-1.49-3.9","voyagetotheplanetofprehistoricwomen_0_35_21-m-5.5","voyagetotheplanetofprehistoricwomen_1_05_41-m-5","waroftherobots_0_04_31-f-4.39","waroftherobots_0_10_22-m-4.8-15","waroftherobots_0_14_32-m-5.7","waroftherobots_0_17_43-m-3.5","waroftherobots_0_20_20-m-5.06","waroftherobots_0_22_15-m-3.5","waroftherobots_0_24_15-f-6.7","waroftherobots_0_26_54-m-6.95-9.5","waroftherobots_0_27_27-m-1.4","waroftherobots_0_30_05-m-3.8","waroftherobots_0_33_16","waroftherobots_0_33_54-m-4.83","waroftherobots_0_35_46-f-3.75","waroftherobots_0_37_19-f-8.7-10.9","waroftherobots_0_40_21-m-3.5","waroftherobots_0_41_45","waroftherobots_0_5_10","waroftherobots_0_5_53","waroftherobots_0_54_07-f-7","waroftherobots_0_57_10-f-8","waroftherobots_0_7_17-m-6.2","waroftherobots_0_7_48-m-5.8","waroftherobots_0_8_38-m-4.90","waroftherobots_1_05_34-m-3.3","waroftherobots_1_06_14-m-8","waroftherobots_1_07_39-m-5.5","waroftherobots_1_10_23-f-4","waroftherobots_1_10_53-f-9.1","waroftherobots_1_11_22","waroftherobots_1_20_42-f-9.2","waroftherobots_1_30_06-m-6.35","waroftherobots_1_35_28-f-6.5-10","waroftherobots_1_36_23-f-2.43","whocopsout_1","whocopsout_2","whocopsout_3","whocopsout_4","whocopsout_5","youngman_00-f-3.7-7.63"
        };

    /// <summary>
    /// Returns true only for a name with an extension whose base part, lowercased, is in the set.
    /// </summary>
    public static bool IsWtdClip(string clipName)
    {
        try
        {
            // Null becomes empty so that it falls into the same no-dot path as any other name
            // without an extension.
            if (clipName == null)
                clipName = "";
            // Only the text after the last dot is removed: "Censorship_00-m-6.3.mp4" becomes
            // "censorship_00-m-6.3" and matches, while "censorship_00-m-6.3" with no extension
            // becomes "censorship_00-m-6" and does not. With no dot at all, LastIndexOf returns -1
            // and Substring throws.
            clipName = clipName.Substring(0, clipName.LastIndexOf(".")).ToLower();
            return wtdClips.Contains(clipName);
        }
        catch (System.Exception)
        {
            // Reached for null, empty or dot-free names through the exception from Substring, and
            // for any other exception in the lookup, so callers always get a plain false instead
            // of an error.
            return false;
        }
    }
}
