/*
 * Drives one line of a mission-complete summary. Init fills the texts and turns signed money and
 * score amounts into count targets. The owning panel then runs the coroutines that type the text,
 * fade the separator and count the numbers. CR_Money and CR_Score also add their amounts to the
 * panel's totals. SkipAnimation jumps to the end state.
 */
using UnityEngine;
using System.Collections;

public class MissionCompleteNewLine : MonoBehaviour
{
    public UILabel header;
    public TabulatingLabel money;
    public TabulatingLabel score;
    public UILabel extraInfo;
    public UISprite separator;
    public float seperatorAlpha = 0.2f;

    [System.NonSerialized]
    public MissionCompleteNewMenuPanel menuPanel;

    [System.NonSerialized]
    public int targetMoney; //< 0 means money not used!

    [System.NonSerialized]
    public int targetScore; //< 0 means score not used!

    [System.NonSerialized]
    public bool simultaneousAnim;

    AutoTypingLabel autoTypeHeader;
    AutoTypingLabel autoTypeExtraInfo;
    bool hasExtraInfo;
    /// <summary>
    /// Set by Init when money arrives negative, so that CR_Money sends the panel a negative amount
    /// while this line's label still counts the magnitude.
    /// </summary>
    bool substractMoney = false;

    void Awake()
    {
        autoTypeHeader = header.GetComponent<AutoTypingLabel>();
        autoTypeExtraInfo = extraInfo.GetComponent<AutoTypingLabel>();
    }

    public void Init(string _header, string _extraInfo, int _money, int _score, float _duration, bool _moneyScoreSimultaneous, MissionCompleteNewMenuPanel _panel)
    {
        menuPanel = _panel;

        header.text = _header;
        autoTypeHeader.Init();

        hasExtraInfo = !string.IsNullOrEmpty(_extraInfo);
        if (!string.IsNullOrEmpty(_extraInfo))
        {
            extraInfo.text = _extraInfo;
            autoTypeExtraInfo.Init();
        }

        simultaneousAnim = _moneyScoreSimultaneous;

        // Handle substraction
        if (_money < 0 && _money != int.MinValue)
        {
            substractMoney = true;
            targetMoney = -_money;
        }
        else
            targetMoney = _money;
        
        // A negative score counts down instead: -300 starts the label at 300 with targetScore 0,
        // so CR_Score animates 300 to 0 and adds 0 to the panel total.
        if (_score < 0 && _score != int.MinValue)
        {
            targetScore = 0;
            score.initialValue = Mathf.Abs(_score);
        }
        else
            targetScore = _score;
    }

    public void SkipAnimation()
    {
        // This stops only coroutines run on this component, such as the separator fade; typing
        // runs on the AutoTypingLabel components and is ended by their own SkipAnimation calls
        // below.
        StopAllCoroutines();

        separator.gameObject.SetActive(true);
        separator.alpha = seperatorAlpha;

        if (targetMoney != int.MinValue)
        {
            money.gameObject.SetActive(true);
            money.SetValue(targetMoney);
        }
        if (targetScore >= 0)
        {
            score.gameObject.SetActive(true);
            score.SetValue(targetScore);
        }

        autoTypeHeader.SkipAnimation();
        autoTypeExtraInfo.SkipAnimation();
    }

    private IEnumerator CR_ShowSeparator()
    {
        separator.gameObject.SetActive(true);
        float dur = 0.5f;
        float t = 0f;

        while (t < dur)
        {
            separator.alpha = Mathf.Lerp(0f, seperatorAlpha, t / dur);
            t += Time.deltaTime;
            yield return null;
        }
    }
    
    public IEnumerator CR_HeaderAutotype(float charDuration)
    {
        // The fade runs as a separate coroutine so it overlaps the typing, while the yield below
        // holds the caller until the header is fully typed.
        StartCoroutine(CR_ShowSeparator());
        
        yield return autoTypeHeader.StartCoroutine(autoTypeHeader.CR_Type(charDuration));
    }

    public IEnumerator CR_ExtraInfoAutotype(float charDuration)
    {
        if (!hasExtraInfo)
            yield break;

        yield return autoTypeExtraInfo.StartCoroutine(autoTypeExtraInfo.CR_Type(charDuration));
    }

    public IEnumerator CR_Score(float duration)
    {
        if (targetScore >= 0)
        {
            score.gameObject.SetActive(true);

            // We only use full animation if we started with no score
            score.targetValue = (score.initialValue > 0) ? 0 : targetScore;
            score.duration = duration;
            // After a short delay the panel total starts counting; the final wait covers the count
            // so a caller can chain steps.
            yield return new WaitForSeconds(0.25f);

            menuPanel.AddToScoreLabel(targetScore, duration);            

            yield return new WaitForSeconds(duration);
        }
    }

    public IEnumerator CR_Money(float duration)
    {
        if (targetMoney >= 0)
        {
            money.gameObject.SetActive(true);

            money.targetValue = targetMoney;
            money.duration = duration;
            yield return new WaitForSeconds(0.25f);

            int moneyAdd = (substractMoney) ? -targetMoney : targetMoney;
            menuPanel.AddToMoneyLabel(moneyAdd, duration);
            

            yield return new WaitForSeconds(duration);
        }
    }
}
