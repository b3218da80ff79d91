/*
 * Stand-in for the game's own assembly (not rebuilt here): just the result-screen coroutines the mod
 * names, each waiting or counting down the way a result screen animates.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Coroutines for the mod to shorten: each yields WaitForSeconds or WaitForSecondsRealtime waits,
/// or null frames while adding deltaTime or unscaledDeltaTime, fixed at 1/60, up to a limit, so
/// Program.Run and the tests can measure them.
/// </summary>
public class RewardsController
{
    public IEnumerator BringInRewards()
    {
        for (int i = 0; i < 3; i++) yield return new WaitForSeconds(0.25f);
    }

    public IEnumerator FadeIn()
    {
        for (float t = 0f; t < 0.5f; t += Time.deltaTime) yield return null;
    }
}

public class EncounterController
{
    public IEnumerator TryGoToNextGrid()
    {
        yield return new WaitForSeconds(0.75f);
    }
}

public class BossRewardController
{
    public IEnumerator DelayAndMoveScene()
    {
        yield return new WaitForSeconds(1.5f);
    }
}

public class EndGameCanvasController
{
    public IEnumerator Populate()
    {
        for (int row = 0; row < 4; row++) yield return new WaitForSecondsRealtime(0.3f);
    }

    public IEnumerator BossPopulateAndAnimate()
    {
        yield return new WaitForSecondsRealtime(1f);
        for (float t = 0f; t < 0.8f; t += Time.unscaledDeltaTime) yield return null;
    }

    public IEnumerator IntroVictoryOrDefeat()
    {
        yield return new WaitForSecondsRealtime(2f);
    }

    public IEnumerator IntroLetter()
    {
        for (float t = 0f; t < 1.2f; t += Time.unscaledDeltaTime) yield return null;
    }

    public IEnumerator StretchInElementVertical()
    {
        for (float t = 0f; t < 0.4f; t += Time.unscaledDeltaTime) yield return null;
    }

    public IEnumerator FadeIn()
    {
        for (float t = 0f; t < 0.6f; t += Time.unscaledDeltaTime) yield return null;
    }
}

public class EndPuzzleCanvasController
{
    public IEnumerator Populate()
    {
        for (int row = 0; row < 3; row++) yield return new WaitForSeconds(0.4f);
    }

    public IEnumerator IntroVictoryOrDefeat()
    {
        yield return new WaitForSeconds(1.5f);
    }

    public IEnumerator IntroLetter()
    {
        for (float t = 0f; t < 1f; t += Time.deltaTime) yield return null;
    }

    public IEnumerator StretchInElementVertical()
    {
        for (float t = 0f; t < 0.3f; t += Time.deltaTime) yield return null;
    }

    public IEnumerator FadeIn()
    {
        for (float t = 0f; t < 0.5f; t += Time.deltaTime) yield return null;
    }
}

public class PlayerCharacterController
{
    public IEnumerator VictoryCoroutine()
    {
        for (float t = 0f; t < 1f; t += Time.deltaTime) yield return null;
        yield return new WaitForSeconds(0.5f);
    }
}

public class UnlocksBannerController
{
    public IEnumerator Populate()
    {
        yield return new WaitForSecondsRealtime(0.5f);
    }

    public IEnumerator ShowUnlockCard()
    {
        for (float t = 0f; t < 1.5f; t += Time.unscaledDeltaTime) yield return null;
        yield return new WaitForSecondsRealtime(1f);
    }
}
