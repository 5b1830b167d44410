/*
 * Keeps every chess piece's StrategiesHolder and the player cards on the same strategy type.
 * SetStrategy switches all holders and the remote cards at once. It updates the local card as soon
 * as that card exists, checking once per second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StrategiesController : Singleton<StrategiesController>
{
    public StrategyType CurrentStrategyType { get; private set; }
    public bool IsReady
    {
        get
        {
            // Reports not ready only while Magic is active and the local card's magic grabber is
            // busy; reading it with Magic active needs PlayerCard.Local to exist.
            return !(CurrentStrategyType == StrategyType.Magic && PlayerCard.Local.Components.Strategies.magicGrabber.IsBusy);
        }
    }

    private StrategiesHolder[] strategiesHolders;

    private void Awake()
    {
        if (!initialized)
            Initialize();
    }

    public override void Initialize()
    {
        base.Initialize();

        List<StrategiesHolder> holderList = new List<StrategiesHolder>();
        foreach (ChessPiece piece in Singleton<ChessPiecesHolder>.Instance.Controllers.Values)
            holderList.Add(piece.GetComponent<StrategiesHolder>());
        strategiesHolders = holderList.ToArray();

        // Starting at None means the first SetStrategy call always passes the equality check.
        CurrentStrategyType = StrategyType.None;
    }

    public void SetStrategy(StrategyType strategy)
    {
        if (CurrentStrategyType == strategy)
            return;

        CurrentStrategyType = strategy;

        foreach (StrategiesHolder holder in strategiesHolders)
            holder.SetStrategy(strategy);

        // StopAllCoroutines cancels a still-waiting call for an earlier strategy, so the local
        // card ends on the latest one.
        StopAllCoroutines();
        StartCoroutine(WaitForCardAndSetStrategy(strategy));

        // A spectator also has a spare remote card to update.
        PlayerCard.Remote.Components.Strategies.SetStrategy(strategy);
        if (NetworkController.IsPlayerSpectator)
            PlayerCard.RemoteSpare.Components.Strategies.SetStrategy(strategy);
    }

    private IEnumerator WaitForCardAndSetStrategy(StrategyType strategy)
    {
        while (PlayerCard.Local == null)
            yield return new WaitForSeconds(1.0f);

        PlayerCard.Local.Components.Strategies.SetStrategy(strategy);
    }
}
