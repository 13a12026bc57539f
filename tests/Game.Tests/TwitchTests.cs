using System;
using System.Linq;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

/// <summary>Twitch: turned on from the options menu.</summary>
public class TwitchTests : GameRun
{
    public TwitchTests(ITestOutputHelper output) : base(output) { }

    /// <summary>Twitch's users endpoint, local: the user of one access code; any other code is unauthorized.</summary>
    private static HttpListener TwitchUsers(string code, string channel)
    {
        int port = new System.Random().Next(20000, 60000);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        UnityWebRequest.HostOverrides["api.twitch.tv"] = "http://127.0.0.1:" + port;
        System.Threading.Tasks.Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var c = await listener.GetContextAsync();
                bool ok = c.Request.Url.AbsolutePath == "/helix/users/" && c.Request.Headers["Authorization"] == "Bearer " + code;
                c.Response.StatusCode = ok ? 200 : 401;
                var body = System.Text.Encoding.UTF8.GetBytes(ok ? "{\"data\":[{\"id\":\"7\",\"display_name\":\"" + channel + "\"}]}" : "{\"message\":\"Invalid OAuth token\"}");
                c.Response.OutputStream.Write(body);
                c.Response.Close();
            }
        });
        return listener;
    }

    /// <summary>The local endpoint answers in real time: each simulated frame waits a little for it.</summary>
    private static bool Answered(bool done)
    {
        System.Threading.Thread.Sleep(2);
        return done;
    }

    [Fact]
    public void TwitchIsTurnedOnInTheOptionsWithAnAccessCodeAndStaysOnAfterARestart()
    {
        using var twitch = TwitchUsers("c0de42", "RiffChannel");
        BootToMainMenu();
        Choose(LocalPlayWebMenu.Instance.GetComponentInChildren<MenuButtonGroup>(), "Options");
        var options = LivingRoomUi.Instance.GetComponentInChildren<OptionsMenu>(true);
        Choose(options.transform.Find("Ui/TopLevel/Group").GetComponent<MenuButtonGroup>(), "streamingSettingsButton");
        Choose(options.transform.Find("Ui/Streaming/Group").GetComponent<MenuButtonGroup>(), "twitchAudienceIntegration");

        // The modal opens with its code input focused; a wrong code shows the error, the right one connects the channel.
        var modal = options.GetComponentInChildren<TwitchIntegrationModal>(true);
        var input = modal.GetComponentInChildren<TMPro.TMP_InputField>(true);
        Assert.True(Engine.RunUntil(() => input.isFocused, 5f), "the Twitch modal's code input did not open " + modal.gameObject.activeInHierarchy + input.gameObject.activeInHierarchy + " " + (UnityEngine.EventSystems.EventSystem.current == null) + " " + UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject + " " + modal.transform.Find("Group").GetComponent<MenuButtonGroup>().GetSelectedIndex() + string.Join(",", modal.transform.Find("Group").GetComponent<MenuButtonGroup>().StoreButtons().Select(b => b.name)) + " " + modal.enabled + " " + SaveDataManager.Instance.GetGameSettings().useTwitchIntegration);
        Type("nope\n");
        var error = modal.transform.Find("Error").gameObject;
        Assert.True(Engine.RunUntil(() => Answered(error.activeSelf), 5f), "a wrong code showed no error");
        Assert.False(SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup());
        Type("\b\b\b\bc0de42\n");
        Assert.True(Engine.RunUntil(() => Answered(SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup()), 5f), "the channel was not connected");
        Assert.False(error.activeSelf);
        Assert.Equal("CANAL CONECTADO: RIFFCHANNEL", modal.transform.Find("Channel").GetComponent<TMPro.TMP_Text>().text);

        // Back to the streaming options (now with Twitch's own options) and out of the menu; after a restart it is on.
        Press(RewiredConsts.Action.MenuBack);
        var streaming = options.transform.Find("Ui/Streaming/Group").GetComponent<MenuButtonGroup>();
        Assert.True(Engine.RunUntil(() => !modal.gameObject.activeSelf && streaming.isActiveAndEnabled, 5f), "the modal did not close");
        Assert.Contains(streaming.StoreButtons(true), b => b.name == "twitchPlaysPAR");
        Choose(streaming, "backRect");
        Choose(options.transform.Find("Ui/TopLevel/Group").GetComponent<MenuButtonGroup>(), "backButtonRect");
        Assert.True(Engine.RunUntil(MainMenuUp, 10f), "the options did not close");
        Restart();
        BootToMainMenu();
        Assert.True(SaveDataManager.Instance.GetGameSettings().TwitchIntegrationSetup());
        Assert.Equal("RiffChannel", SaveDataManager.Instance.GetGameSettings().twitchIntegrationChannel);
        Assert.Empty(Errors);
    }
}
