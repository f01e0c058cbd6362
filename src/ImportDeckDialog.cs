/*
 * Imports a deck by pulling a GUID out of a pasted URL, fetching that decklist from a web API,
 * converting it through the card database and showing the identity image and a grouped card list.
 * The request is polled in Update instead of awaited, and a non-null mRequest is the busy flag
 * that hides Import and Save and locks the URL field until the finished response is handled. Init
 * must supply the card database and image cache before a response arrives, because conversion and
 * display both use them. Save hides the dialog and raises SaveDeckClicked with the converted deck.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ImportDeckDialog : MonoBehaviour
{
    [SerializeField]
    private Button mCancelButton;
    [SerializeField]
    private Button mImportButton;
    [SerializeField]
    private Button mSaveButton;
    [SerializeField]
    private GameObject mUrlErrorMessage;
    [SerializeField]
    private TMPro.TextMeshProUGUI mErrorText;
    [SerializeField]
    private TMPro.TMP_InputField mUrl;
    [SerializeField]
    private MeshRenderer mIdRenderer;
    [SerializeField]
    private TMPro.TextMeshProUGUI mDeckList;
    [SerializeField]
    private GameObject mDeckListScrollView;
    // The decklist web API's address; a run may point it at another server, such as the local
    // stand-in in stubs/DeckApi.
    [SerializeField]
    private string mDecklistApiBase = "https://netrunnerdb.com";

    /// <summary>
    /// The request in flight, if any. Update reads it once it is done and then sets it back to
    /// null, so each response is handled a single time.
    /// </summary>
    private UnityWebRequest mRequest;
    /// <summary>
    /// The last deck that converted without error. It stays null until a download succeeds and is
    /// reset by StartImport and Clear, and Save stays hidden while it is null.
    /// </summary>
    private Deck mImportedDeck;
    private CardDatabase mCardDatabase;
    private ImageCache mImageCache;

    public event Action<Deck> SaveDeckClicked;

    void Awake()
    {
        mCancelButton.onClick.AddListener(() => gameObject.SetActive(false));
        // Update makes Import interactable only when a GUID was parsed, so a click normally passes
        // a non-empty GUID.
        mImportButton.onClick.AddListener(() => StartImport(ExtractGuidOrEmpty(mUrl.text)));
        mSaveButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            // Save is only visible while a converted deck exists, so handlers receive that deck.
            SaveDeckClicked?.Invoke(mImportedDeck);
        });
    }

    public void Init(CardDatabase cardDatabase, ImageCache imageCache)
    {
        mCardDatabase = cardDatabase;
        mImageCache = imageCache;
    }

    // Start is called before the first frame update
    public void Start()
    {
        HideDeck();
        HideError();
    }

    // Update is called once per frame
    void Update()
    {
        bool busy = mRequest != null;

        // The URL is reparsed every frame. The error message needs non-empty text with no GUID in
        // it, so an empty field shows no error.
        Guid deckGuid = ExtractGuidOrEmpty(mUrl.text);
        mUrlErrorMessage.SetActive(mUrl.text.Length > 0 && deckGuid == Guid.Empty);
        mImportButton.interactable = deckGuid != Guid.Empty;

        mImportButton.gameObject.SetActive(!busy);
        mSaveButton.gameObject.SetActive(!busy && mImportedDeck != null);
        mCancelButton.gameObject.SetActive(mImportButton != null);

        mUrl.interactable = !busy;

        if (mRequest != null && mRequest.isDone)
        {
            if (mRequest.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    JObject root = JObject.Parse(mRequest.downloadHandler.text);

                    // A missing, non-array or empty "data" entry counts as not found, and only the
                    // first entry is used.
                    var array = (root["data"] as JArray);
                    if (array == null || array.Count == 0)
                    {
                        ShowError("Deck not found");
                    }
                    else
                    {

                        var deckFromNetrunner = array.First().ToObject<NrdbDeckModel>();

                        if (deckFromNetrunner.cards.Count == 0)
                        {
                            ShowError("Deck is empty");
                        }
                        else
                        {
                            // A null result from the conversion is reported as an invalid deck.
                            mImportedDeck = Deck.FromNrdbDeckModel(deckFromNetrunner, mCardDatabase);

                            if (mImportedDeck != null)
                            {
                                DisplayDeck(mImportedDeck);
                            }
                            else
                            {
                                mImportedDeck = null;
                                ShowError("Deck downloaded, but invalid");
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // Malformed JSON or a failed conversion lands here, and the full exception
                    // text is shown instead of escaping Update.
                    ShowError("Something is busted: " + err);
                }
            }
            else
            {
                ShowError("Web error: " + mRequest.error);
            }
            // Cleared on success and on failure alike, so the busy state ends and Import
            // reappears.
            mRequest = null;
        }
    }

    /// <summary>
    /// Dropping mRequest here means a pending response is never read.
    /// </summary>
    public void Clear()
    {
        mImportedDeck = null;
        HideDeck();
        HideError();
        mUrl.text = "";
        mRequest = null;
    }

    /// <summary>
    /// Splits on '/' and returns the first segment that parses as a GUID, so both
    /// ".../decklist/&lt;guid&gt;/name" and a bare GUID work. TryParse leaves Guid.Empty on
    /// failure, so Empty comes back when no segment parses.
    /// </summary>
    private static Guid ExtractGuidOrEmpty(string url)
    {
        string[] ids = url.Split(new[] { '/' });
        Guid guid = Guid.Empty;
        foreach (string id in ids)
            if (Guid.TryParse(id, out guid))
                break;
        return guid;
    }

    private void StartImport(Guid deckGuid)
    {
        // The GUID is formatted in its hyphenated form after the base address. SendWebRequest
        // returns at once and Update polls the result.
        mRequest = UnityWebRequest.Get(string.Format(mDecklistApiBase + "/api/2.0/public/decklist/{0}", deckGuid));
        mRequest.SendWebRequest();
        // The old deck, error and list are cleared so a stale result isn't shown while loading.
        mImportedDeck = null;
        HideError();
        HideDeck();
    }

    private void DisplayDeck(Deck importedDeck)
    {
        mIdRenderer.transform.parent.gameObject.SetActive(true);
        // With no identity, or no cached image, the texture is null and the material shows none.
        Texture2D idImg = importedDeck.Identity != null ? mImageCache.GetCardImageOrNull(importedDeck.Identity) : null;
        mIdRenderer.material.mainTexture = idImg;

        mDeckListScrollView.SetActive(true);
        mDeckList.text = GetDeckLines(importedDeck, mCardDatabase);
    }

    /// <summary>
    /// Builds rich text with the identity first, then non-identity cards grouped by title with
    /// counts, ordered by the first card's type and then by title. A title missing from the
    /// supported list gets " [Unsupported]" and a red color tag, e.g. three supported copies of X
    /// give "3 X".
    /// </summary>
    public static string GetDeckLines(Deck deck, CardDatabase db)
    {
        StringBuilder builder = new StringBuilder();

        bool idSupported = db.GetSupportedCardTitles().Contains(deck.Identity.Title);
        var idLine = deck.Identity.Title + (idSupported ? "" : " [Unsupported]");
        var idRichLine = idSupported ? idLine : "<color=\"red\">" + idLine + "</color>";
        builder.AppendLine(idRichLine);
        foreach (var g in deck.NonIdCards.GroupBy(c => c.Title).OrderBy(g => g.First().Type).ThenBy(g => g.First().Title))
        {
            bool isSupported = db.GetSupportedCardTitles().Contains(g.Key);
            var line = string.Format("{0} {1}", g.Count(), g.Key) + (isSupported ? "" : " [Unsupported]");
            var richLine = isSupported ? line : "<color=\"red\">" + line + "</color>";
            builder.AppendLine(richLine);
        }
        return builder.ToString();
    }

    private void HideDeck()
    {
        mIdRenderer.transform.parent.gameObject.SetActive(false);
        mDeckListScrollView.SetActive(false);
    }

    private void ShowError(string error)
    {
        mErrorText.gameObject.SetActive(true);
        mErrorText.text = error;
    }

    private void HideError()
    {
        mErrorText.gameObject.SetActive(false);
    }
}
