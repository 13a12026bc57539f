/*
 * Holds the project's sound-effect clips, which are assigned in the Unity Inspector, and turns
 * them into two lookup tables for inline sound cues. SetupInlineSfxForFrontEnd returns plain
 * string pairs: a label to show and the bracketed token it inserts. SetupInlineSfx returns
 * AudioManager.SfxReplacement entries, each tying a lowercase trigger phrase and a bracketed token
 * to a clip or a clip array. Neither method keeps state: each call builds a fresh list from the
 * current field values. The machine-gun clips are in neither table and are reached only through
 * GetMachineGunSfx.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Derives from Singleton&lt;AudioLibraryV2&gt;, and no field is set in code. A slot left empty in
/// the Inspector stays null and is passed into the tables as null.
/// </summary>
public class AudioLibraryV2 : Singleton<AudioLibraryV2>
{
    /// <summary>
    /// These two public clips and christmasMusic below are never read in this class; other code
    /// reads them directly.
    /// </summary>
    public AudioClip howToPickAutoRefreshVox;
    public AudioClip howToPickAutoRefreshMux;

    public AudioClip christmasMusic;

    /// <summary>
    /// The private serialized fields below can be edited in the Inspector but not by other classes.
    /// They are reached only through the two table builders and GetMachineGunSfx.
    /// </summary>
    [Header("Sfx")]
    [SerializeField] private AudioClip airHorn;
    [SerializeField] private AudioClip babaBooey;
    [SerializeField] private AudioClip rimshot;
    /// <summary>
    /// Array fields such as this one hold several takes of one sound. The whole array goes into
    /// SfxReplacement, so choosing among the takes is left to that type.
    /// </summary>
    [SerializeField] private AudioClip[] boneBreak;
    [SerializeField] private AudioClip bonk;
    [SerializeField] private AudioClip buzzer;
    [SerializeField] private AudioClip cameraShutter;
    [SerializeField] private AudioClip chainsaw;
    [SerializeField] private AudioClip chatteringTeeth;
    [SerializeField] private AudioClip[] cough;
    [SerializeField] private AudioClip[] djScratch;
    [SerializeField] private AudioClip dolphin;
    [SerializeField] private AudioClip drumRoll;
    [SerializeField] private AudioClip elephant;
    [SerializeField] private AudioClip computerError;
    [SerializeField] private AudioClip finishHim;
    [SerializeField] private AudioClip goat;
    /// <summary>
    /// Unlike the other arrays, machineGun is not in either inline table. Callers get it only
    /// through GetMachineGunSfx.
    /// </summary>
    [SerializeField] private AudioClip[] machineGun;
    [SerializeField] private AudioClip mouseClick;
    [SerializeField] private AudioClip musicDramaticReveal;
    [SerializeField] private AudioClip musicFogHorn;
    [SerializeField] private AudioClip musicMoreYouKnow;
    [SerializeField] private AudioClip danceMusic;
    [SerializeField] private AudioClip suspenseMusic;
    [SerializeField] private AudioClip jazzBass;
    [SerializeField] private AudioClip noisemaker;
    [SerializeField] private AudioClip phone;
    [SerializeField] private AudioClip[] punch;
    [SerializeField] private AudioClip sadTrombone;
    [SerializeField] private AudioClip sheep;
    [SerializeField] private AudioClip shotgunShot;
    [SerializeField] private AudioClip trumpet;
    [SerializeField] private AudioClip yeet;
    [SerializeField] private AudioClip[] gunCocking;

    #region Inline Sfx

    /// <summary>
    /// Builds a new list of 33 entries, one per sound in display order. Each entry is a dictionary
    /// with exactly the keys "display" and "replacement". The tokens are separate string literals
    /// from those in SetupInlineSfx, so editing one table does not change the other.
    /// </summary>
    public List<Dictionary<string, string>> SetupInlineSfxForFrontEnd()
    {
        List<Dictionary<string, string>> inlineSfxReplacements = new List<Dictionary<string, string>>();
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Air Horn" },
            { "replacement", "(Air Horn)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Rim Shot" },
            { "replacement", "(Rim Shot)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Bone Break" },
            { "replacement", "(Bone Break)" }
        });
        // The display text keeps escaped quotation marks, so the label reads "Baba Booey" with
        // quotes, while the inserted token has none.
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "\"Baba Booey\"" },
            { "replacement", "(Baba Booey)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Bonk" },
            { "replacement", "(Bonk)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Buzzer" },
            { "replacement", "(Buzzer)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Camera" },
            { "replacement", "(Camera)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Chainsaw" },
            { "replacement", "(Chainsaw)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Chattering Teeth" },
            { "replacement", "(Chattering Teeth)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Cough" },
            { "replacement", "(Cough)" }
        });
        // The label and the token differ here. The front end shows "DJ Record Scratch" but inserts
        // "(DJ Scratch)", so anything that matches tokens sees the shorter form.
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "DJ Record Scratch" },
            { "replacement", "(DJ Scratch)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Dolphin" },
            { "replacement", "(Dolphin)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Drum Roll" },
            { "replacement", "(Drum Roll)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Elephant" },
            { "replacement", "(Elephant)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Computer Error" },
            { "replacement", "(Computer Error)" }
        });
        // Only the label carries the "Video Game - " prefix and the quotes; the token is just
        // "(Finish Him)".
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Video Game - \"Finish Him\"" },
            { "replacement", "(Finish Him)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Goat" },
            { "replacement", "(Goat)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Mouse Click" },
            { "replacement", "(Mouse Click)" }
        });
        // The "Music - " prefix appears only in the labels of this group. Each token is a
        // shortened form, for example "(Dramatic)" and "(Suspense)".
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Music - Dramatic Reveal" },
            { "replacement", "(Dramatic)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Music - Foghorn" },
            { "replacement", "(Foghorn Music)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Music - Dance" },
            { "replacement", "(Dance Music)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Music - Suspense" },
            { "replacement", "(Suspense)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Music - Jazz Bass" },
            { "replacement", "(Jazz Bass)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Music - The More You Know" },
            { "replacement", "(More You Know)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Party Noisemaker" },
            { "replacement", "(Noisemaker)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Phone Ringing" },
            { "replacement", "(Phone)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Punch" },
            { "replacement", "(Punch)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Sad Trombone" },
            { "replacement", "(Sad Trombone)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Sheep" },
            { "replacement", "(Sheep)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Shotgun Shot" },
            { "replacement", "(Shotgun Shot)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Trumpet" },
            { "replacement", "(Trumpet)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "\"Yeet\"" },
            { "replacement", "(Yeet)" }
        });
        inlineSfxReplacements.Add(new Dictionary<string, string>
        {
            { "display", "Gun Cocking" },
            { "replacement", "(Gun Cocking)" }
        });
        // The caller owns the returned list. Nothing here caches it, so changes made to it do not
        // carry over to the next call.
        return inlineSfxReplacements;
    }

    /// <summary>
    /// Builds a new list of 38 entries. It is longer than the 33 front-end entries because five
    /// sounds have two trigger phrases: air horn, rim shot, DJ scratch, suspense and jazz bass. All
    /// triggers are lowercase, and most tokens keep the same spelling as the trigger.
    /// </summary>
    public List<AudioManager.SfxReplacement> SetupInlineSfx()
    {
        List<AudioManager.SfxReplacement> inlineSfx = new List<AudioManager.SfxReplacement>();

        // "air horn" and "airhorn" are aliases with the same token and the same clip, so either
        // spelling leads to one sound.
        inlineSfx.Add(new AudioManager.SfxReplacement("air horn", "(Air Horn)", airHorn));
        inlineSfx.Add(new AudioManager.SfxReplacement("airhorn", "(Air Horn)", airHorn));
        inlineSfx.Add(new AudioManager.SfxReplacement("baba booey", "(Baba Booey)", babaBooey));
        inlineSfx.Add(new AudioManager.SfxReplacement("rimshot", "(Rim Shot)", rimshot));
        inlineSfx.Add(new AudioManager.SfxReplacement("rim shot", "(Rim Shot)", rimshot));
        // Array fields such as boneBreak, cough, djScratch, punch and gunCocking go in as whole
        // arrays, not as single clips.
        inlineSfx.Add(new AudioManager.SfxReplacement("bone break", "(Bone Break)", boneBreak));
        inlineSfx.Add(new AudioManager.SfxReplacement("bonk", "(Bonk)", bonk));
        inlineSfx.Add(new AudioManager.SfxReplacement("buzzer", "(Buzzer)", buzzer));
        inlineSfx.Add(new AudioManager.SfxReplacement("camera", "(Camera)", cameraShutter));
        inlineSfx.Add(new AudioManager.SfxReplacement("chainsaw", "(Chainsaw)", chainsaw));
        inlineSfx.Add(new AudioManager.SfxReplacement("chattering teeth", "(Chattering Teeth)", chatteringTeeth));
        inlineSfx.Add(new AudioManager.SfxReplacement("cough", "(Cough)", cough));
        inlineSfx.Add(new AudioManager.SfxReplacement("dj scratch", "(DJ Record Scratch)", djScratch));
        // The bare "dj" alias maps to the same token and array as "dj scratch". It is also the
        // start of that longer phrase.
        inlineSfx.Add(new AudioManager.SfxReplacement("dj", "(DJ Record Scratch)", djScratch));
        inlineSfx.Add(new AudioManager.SfxReplacement("dolphin", "(Dolphin)", dolphin));
        inlineSfx.Add(new AudioManager.SfxReplacement("drum roll", "(Drum Roll)", drumRoll));
        inlineSfx.Add(new AudioManager.SfxReplacement("elephant", "(Elephant)", elephant));
        inlineSfx.Add(new AudioManager.SfxReplacement("computer error", "(Computer Error)", computerError));
        inlineSfx.Add(new AudioManager.SfxReplacement("finish him", "(Finish Him)", finishHim));
        inlineSfx.Add(new AudioManager.SfxReplacement("goat", "(Goat)", goat));
        inlineSfx.Add(new AudioManager.SfxReplacement("mouse click", "(Mouse Click)", mouseClick));
        // The trigger "dramatic" inserts "(Dramatic Reveal Music)". That token is longer than the
        // "(Dramatic)" token in the front-end table.
        inlineSfx.Add(new AudioManager.SfxReplacement("dramatic", "(Dramatic Reveal Music)", musicDramaticReveal));
        inlineSfx.Add(new AudioManager.SfxReplacement("foghorn music", "(Foghorn Music)", musicFogHorn));
        inlineSfx.Add(new AudioManager.SfxReplacement("more you know", "(More You Know Music)", musicMoreYouKnow));
        inlineSfx.Add(new AudioManager.SfxReplacement("dance music", "(Dance Music)", danceMusic));
        // "suspense" and "suspense music" both insert "(Suspenseful Music)" with the same clip. In
        // this list the shorter trigger comes first, while for jazz the longer one does.
        inlineSfx.Add(new AudioManager.SfxReplacement("suspense", "(Suspenseful Music)", suspenseMusic));
        inlineSfx.Add(new AudioManager.SfxReplacement("suspense music", "(Suspenseful Music)", suspenseMusic));
        inlineSfx.Add(new AudioManager.SfxReplacement("jazz bass", "(Jazz Bass)", jazzBass));
        inlineSfx.Add(new AudioManager.SfxReplacement("jazz", "(Jazz Bass)", jazzBass));
        inlineSfx.Add(new AudioManager.SfxReplacement("noisemaker", "(Party Noisemaker)", noisemaker));
        // The trigger is just "phone", but the token is the fuller "(Phone Ringing)". The same
        // holds for "noisemaker" and "(Party Noisemaker)".
        inlineSfx.Add(new AudioManager.SfxReplacement("phone", "(Phone Ringing)", phone));
        inlineSfx.Add(new AudioManager.SfxReplacement("punch", "(Punch)", punch));
        inlineSfx.Add(new AudioManager.SfxReplacement("sad trombone", "(Sad Trombone)", sadTrombone));
        inlineSfx.Add(new AudioManager.SfxReplacement("sheep", "(Sheep)", sheep));
        inlineSfx.Add(new AudioManager.SfxReplacement("shotgun shot", "(Shotgun Shot)", shotgunShot));
        inlineSfx.Add(new AudioManager.SfxReplacement("trumpet", "(Trumpet)", trumpet));
        inlineSfx.Add(new AudioManager.SfxReplacement("yeet", "(Yeet)", yeet));
        inlineSfx.Add(new AudioManager.SfxReplacement("gun cocking", "(Gun Cocking)", gunCocking));

        // Like the front-end list, this is a new list each call. The clip references inside it
        // point to the same AudioClip objects this component holds.
        return inlineSfx;
    }
    #endregion

    /// <summary>
    /// Returns the serialized array itself, not a copy, because arrays are reference types. A
    /// caller writing into it changes what this component holds. It returns null or an empty array
    /// if nothing was assigned in the Inspector.
    /// </summary>
    public AudioClip[] GetMachineGunSfx()
    {
        return machineGun;
    }
}
