public partial class RMScript : RandomMap
{
    /// <summary>
    /// For each AI player of the team and each pair of resources, a repeating trade every interval
    /// seconds: with more than surplusAbove of the first and less than shortBelow of the second, the
    /// player gets sellAmount of the first and buyAmount of the second.
    /// </summary>
    private void UtilsEC_AddMarketManager(int nTeam, int surplusAbove, int shortBelow, int sellAmount, int buyAmount, float interval)
    {
        string[] resources = { "Food", "Wood", "Gold", "Stone" };
        for (int aiPlayer = 1; aiPlayer < cNumberPlayers; aiPlayer++)
        {
            if (GetPlayerTeam(aiPlayer) != nTeam || IsPlayerHuman(aiPlayer))
            {
                continue;
            }
            foreach (string surplus in resources)
            {
                foreach (string shortage in resources)
                {
                    if (surplus == shortage)
                    {
                        continue;
                    }
                    CreateTrigger("UtilsEC_" + m_CurrentCTTriggerIndex++ + "_MARKET_P" + aiPlayer + "_" + surplus + "_" + shortage, true, false);
                    TriggerCondition_Timer(interval);
                    TriggerCondition_PlayerResource(aiPlayer, surplus, ">", surplusAbove);
                    TriggerCondition_PlayerResource(aiPlayer, shortage, "<", shortBelow);
                    TriggerEffect_GrantResources(aiPlayer, surplus, sellAmount);
                    TriggerEffect_GrantResources(aiPlayer, shortage, buyAmount);
                }
            }
        }
    }
}
