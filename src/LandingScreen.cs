/*
 * Puts the landing screen into a first-run tutorial state the first time it is enabled while no
 * distance has been travelled. In that state customization is hidden, both start buttons are
 * locked, the score icon is dimmed, the tutorial hand is shown and notification interaction is
 * off.
 */
using UnityEngine;
using UnityEngine.UI;

public class LandingScreen : MonoBehaviour
{
    private bool setup;

    private void OnEnable()
    {
        // Once any distance is travelled or Setup has run, enabling changes nothing, and nothing
        // here restores the buttons.
        if (GameData.GetTravelledDistanceTotal() > 0f || setup)
        {
            return;
        }

        if (!setup)
        {
            Setup();
        }
    }

    private void Setup()
    {
        NotificationArea notificationArea = transform.Find("NotificationArea").GetComponent<NotificationArea>();

        GameObject loadoutObject = transform.Find("ButtonRow/Customization").gameObject;

        Button buttonScore = transform.Find("ButtonRow/Start/Empty").GetComponent<Button>();
        Button buttonStart = transform.Find("ButtonRow/Start/Add").GetComponent<Button>();

        GameObject tutorialHand = transform.Find("ButtonRow/Start/Play/TutorialHand").gameObject;

        // setup button color effect
        buttonScore.GetComponentInChildren<TweenColor>().enabled = false;
        // change button icon color
        buttonScore.transform.Get<Image>("Icon").color = new Color(1f,1f,1f, 0.5f);

        loadoutObject.SetActive(false);

        buttonScore.interactable = false;
        buttonStart.interactable = false;

        tutorialHand.SetActive(true);

        notificationArea.EnableInteraction(false);

        setup = true;
    }
}
