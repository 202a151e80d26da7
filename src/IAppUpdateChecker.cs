/*
 * Contract for the update URL lookup and the days-left check.
 */
using UnityEngine;

public interface IAppUpdateChecker
{
    string GetUpdateUrl(RuntimePlatform plateform);
    int DaysLeftBeforeUpdateRequired();
}
