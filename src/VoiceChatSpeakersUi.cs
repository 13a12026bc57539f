/*
 * Shows the names of voice-chat participants who are currently speaking. Every 0.05 s of unscaled
 * time it fetches the participants with detected speech and gives the i-th speaker to the i-th
 * name slot, hiding the rest. Speakers beyond the slot count are not shown.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using VivoxUnity;

public class VoiceChatSpeakersUi : MonoBehaviour
{
    public static VoiceChatSpeakersUi INSTANCE;

    [SerializeField]
    private VoiceChatSpeakerUiName[] _names;

    private const float UPDATE_EVERY = 0.05f;

    private float _updateCounter;

    private List<VoiceChatSpeakerUiName> _namesList;

    private void Awake()
    {
        INSTANCE = this;

        gameObject.SetActive(false);

        SetupNames();

        for (var i = 0; i < _namesList.Count; i++)
        {
            _namesList[i].gameObject.SetActive(false);
        }
    }

    private void SetupNames()
    {
        if (_namesList != null)
            return;

        _namesList = new List<VoiceChatSpeakerUiName>(_names);

        // Adds one extra slot cloned from the first and placed at y = -300, so at least one
        // serialized name is needed. The null check above makes this run only once.
        var logoName = Instantiate(_names[0], _names[0].transform.parent);
        logoName.GetComponent<RectTransform>().SetYPosition(-300f);

        _namesList.Add(logoName);
    }

    private void OnEnable()
    {
        // Starting at the threshold makes the first Update refresh immediately.
        _updateCounter = UPDATE_EVERY;
    }
    
    private void Update()
    {
        UpdateNames();
    }
    
    private void UpdateNames()
    {
        _updateCounter += Time.unscaledDeltaTime;

        if (_updateCounter < UPDATE_EVERY)
            return;

        _updateCounter = 0f;

        var speakers = VoiceChatManager.Instance.GetParticipants().Where(x => x.SpeechDetected).ToArray();

        for (var i = 0; i < _namesList.Count; ++i)
        {
            if (speakers.Length > i)
            {
                _namesList[i].UpdateDisplay(speakers[i].Account.DisplayName);
            }
            else
            {
                _namesList[i].gameObject.SetActive(false);
            }
        }
    }
}
