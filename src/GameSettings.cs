/*
 * Holds the game-wide language choice and loads the localized phrase table and matching
 * TextMeshPro font for it. Init runs once: it reads the saved language index from GameSettingData,
 * parses the "Phrases_<code>" TextAsset from Resources into a GameLanguage with JsonUtility, hands
 * it to GameLanguage.Init, then applies the font. ChangeLanguage repeats that load after the saved
 * index changes, keeps the current objective dialog line across the reload, fires OnLangChange,
 * reapplies fonts and refreshes every TextFromLanguage component. State lives in a private
 * singleton plus two static font fields.
 */
using System.Text;
using UnityEngine;
using TMPro;

[System.Serializable]
public class GameSettings
{
	public enum CONTROLLER_TYPE { XBOX, PLAYSTATION5, PLAYSTATION4, SWITCH, SWITCH_JOYCON_R, SWITCH_JOYCON_L,DECK, }
	public enum InputType { Keyboard, Controller };

	public static bool isP2Joined = false;
	public static bool isFirstTimeLoad = false;

	public enum LANGUAGE
	{
		ENGLISH,
		DEUTSCH,
		FRANÇAIS,
		ESPAÑOL,
		PORTUGUESE,
		PORTUGUESE_BR,
		ESPAÑOL_LAT,
		LIETUVIŲ,
		POLSKI,
		한국어,
		简体中文,
		繁體中文,
		日本語
	}

	/// <summary>
	/// Member names form the Resources path suffix, for example "Phrases_PT_BR". Ordinals are the
	/// int stored in GameSettingData.langaugageSelected. The 13 members follow the same order as
	/// LANGUAGE.
	/// </summary>
	public enum LANGUAGE_SHORTENED
	{
		EN,
		DE,
		FR,
		ES,
		PT,
		PT_BR,
		ES_LAT,
		LT,
		PL,
		KOR,
		CNS,
		CNT,
		JA
	}

	/// <summary>
	/// Null until Init runs. Until then GetLanguageSelected reports 0, which is EN.
	/// </summary>
	static GameSettings m_instance = null;
	GameLanguage m_gameLanguage = null;
	LANGUAGE_SHORTENED languageSelected = LANGUAGE_SHORTENED.EN;

	public static bool developmentMode = false;

    public static void Init()
    {
		// Later calls return here, so the phrase table and fonts load only once.
		if (m_instance != null)
		{
			return;
		}

        m_instance = new GameSettings();
		if (m_instance.m_gameLanguage == null)
		{
			m_instance.m_gameLanguage = new GameLanguage();

			// -1 means no saved choice, so EN stays selected. A saved 9 becomes KOR and loads
			// "Phrases_KOR".
			if(GameSettingData.instance.langaugageSelected != -1)
				m_instance.languageSelected = ((LANGUAGE_SHORTENED)GameSettingData.instance.langaugageSelected);

			var curLang = Resources.Load<TextAsset>("Phrases_" + m_instance.languageSelected.ToString());
			// Korean, both Chinese variants and Japanese parse TextAsset.text directly. Every
			// other language decodes the raw bytes explicitly as UTF-8.
			if(m_instance.languageSelected == LANGUAGE_SHORTENED.KOR ||
			m_instance.languageSelected == LANGUAGE_SHORTENED.CNS ||
			m_instance.languageSelected == LANGUAGE_SHORTENED.CNT ||
			m_instance.languageSelected == LANGUAGE_SHORTENED.JA)
			{
				m_instance.m_gameLanguage = JsonUtility.FromJson<GameLanguage>(curLang.text);
			}
			else
			{
				m_instance.m_gameLanguage = JsonUtility.FromJson<GameLanguage>(
				Encoding.UTF8.GetString(curLang.bytes));
			}

			// Passes false here, where ChangeLanguage passes true.
			GameLanguage.Init(m_instance.m_gameLanguage, false);
			// Must run after languageSelected is set, because LoadFontAsset reads it through
			// GetLanguageSelected.
			LoadFontAsset();
		}
    }

	/// <summary>
	/// Picks the font for the current language and caches it as both the normal and subtitle font.
	/// It then assigns the font to every TextMeshProUGUI found, inactive ones included, and calls
	/// UpdateFontAsset on each.
	/// </summary>
	public static void LoadFontAsset()
	{
		TMP_FontAsset fontAssetForScene;

		switch((LANGUAGE_SHORTENED)GetLanguageSelected())
		{
			// Covers EN, DE, FR, ES, PT, PT_BR, ES_LAT, LT and PL, which all share the DEFAULT
			// font.
			default:
				fontAssetForScene = Resources.Load("Fonts/DEFAULT") as TMP_FontAsset;
				currentAssetSubtitles = fontAssetForScene;
				break;
			case LANGUAGE_SHORTENED.KOR:
				fontAssetForScene = Resources.Load("Fonts/KOR") as TMP_FontAsset;
				currentAssetSubtitles = fontAssetForScene;
				break;
			case LANGUAGE_SHORTENED.CNS:
				fontAssetForScene = Resources.Load("Fonts/CNS") as TMP_FontAsset;
				currentAssetSubtitles = fontAssetForScene;
				break;
			case LANGUAGE_SHORTENED.CNT:
				fontAssetForScene = Resources.Load("Fonts/CNT") as TMP_FontAsset;
				currentAssetSubtitles = fontAssetForScene;
				break;
			case LANGUAGE_SHORTENED.JA:
				fontAssetForScene = Resources.Load("Fonts/JA") as TMP_FontAsset;
				currentAssetSubtitles = fontAssetForScene;
				break;
		}

		currentAsset = fontAssetForScene;
		TextMeshProUGUI[] textMeshProUGUIs = Object.FindObjectsOfType<TextMeshProUGUI>(true);
		for (int i = 0; i < textMeshProUGUIs.Length; i++)
		{
			textMeshProUGUIs[i].font = fontAssetForScene;
			textMeshProUGUIs[i].UpdateFontAsset();
		}
	}

	/// <summary>
	/// Uses the same language-to-font mapping as LoadFontAsset, but only loads and returns the
	/// font, without caching or applying it.
	/// </summary>
	public static TMP_FontAsset GetFontAssetByLang(LANGUAGE_SHORTENED _lang)
	{
		switch(_lang)
		{
			default:
				return Resources.Load("Fonts/DEFAULT") as TMP_FontAsset;
			case LANGUAGE_SHORTENED.KOR:
				return Resources.Load("Fonts/KOR") as TMP_FontAsset;
			case LANGUAGE_SHORTENED.CNS:
				return Resources.Load("Fonts/CNS") as TMP_FontAsset;
			case LANGUAGE_SHORTENED.CNT:
				return Resources.Load("Fonts/CNT") as TMP_FontAsset;
			case LANGUAGE_SHORTENED.JA:
				return Resources.Load("Fonts/JA") as TMP_FontAsset;
		}
	}

	/// <summary>
	/// Both fields are set only by LoadFontAsset and hold the same asset. They are null before it
	/// first runs.
	/// </summary>
	static TMP_FontAsset currentAsset;
	static TMP_FontAsset currentAssetSubtitles;
	public static TMP_FontAsset GetCurrentFontAsset()
	{
		return currentAsset;
	}
	public static TMP_FontAsset GetCurrentSubtitleFontAsset()
	{
		return currentAssetSubtitles;
	}

	public static int GetLanguageSelected()
	{
		if (m_instance == null)
		{
			return 0;
		}

		return (int)m_instance.languageSelected;
	}

	/// <summary>
	/// Reads m_instance without a check, so Init must have run first.
	/// </summary>
	public static void ChangeLanguage()
	{
		m_instance.languageSelected = ((LANGUAGE_SHORTENED)GameSettingData.instance.langaugageSelected);
		var curLang = Resources.Load<TextAsset>("Phrases_" + m_instance.languageSelected.ToString());

		// The same languages as in Init take the text path.
		if (m_instance.languageSelected == LANGUAGE_SHORTENED.KOR ||
			m_instance.languageSelected == LANGUAGE_SHORTENED.CNS ||
			m_instance.languageSelected == LANGUAGE_SHORTENED.CNT ||
			m_instance.languageSelected == LANGUAGE_SHORTENED.JA)
		{
			m_instance.m_gameLanguage = JsonUtility.FromJson<GameLanguage>(curLang.text);
		}
		else
		{
			m_instance.m_gameLanguage = JsonUtility.FromJson<GameLanguage>(
				Encoding.UTF8.GetString(curLang.bytes));
		}

		// The objective's line index is read before GameLanguage.Init replaces the language data
		// and written back afterwards, so the objective keeps its place across the switch.
		int objectiveLine = 0;
		if (GameManager.m_instance != null && GameLanguage.GetCurrentObjectiveDialog() != null)
		{
			objectiveLine = GameLanguage.GetCurrentObjectiveDialog().currentTextLine;
		}

		GameLanguage.Init(m_instance.m_gameLanguage, true);

		// Listeners are notified before fonts are reapplied and before the TextFromLanguage
		// refresh below.
		GameLanguage.OnLangChange.Invoke();
		LoadFontAsset();

		if (GameManager.m_instance != null && GameLanguage.GetCurrentObjectiveDialog() != null)
		{
			GameLanguage.GetCurrentObjectiveDialog().currentTextLine = objectiveLine;
		}

		//checkforstatictexts
		TextFromLanguage[] textsWithLanguages = Object.FindObjectsOfType<TextFromLanguage>(true);
		for (int i = 0; i < textsWithLanguages.Length; i++)
		{
			textsWithLanguages[i].UpdateText();
		}
	}

}
