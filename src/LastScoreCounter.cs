/*
 * At Awake, shows the last run's score from the session info as a three-digit padded integer.
 */
using SweetMeat;
using UnityEngine;
using UnityEngine.UI;

public class LastScoreCounter : MonoBehaviour
{
    public Text counter;

    private void Awake()
    {
        counter.text = ((int)SweetMeat.Session.info[Session.SCORE_LAST_RUN]).ToString("000");
    }
}
