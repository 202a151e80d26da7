/*
 * Builds a screenshot session from a job and a password. The API version from the job decides
 * whether ApiUrl and InstanceName come from the job directly or are derived from its client base
 * URL. ElementId is not stored but read from the job's current settings on every access.
 * Validation adds email and Pwd checks to the base checks.
 */
using JetBrains.Annotations;
using UnityEngine;

public sealed class SessionInfoScreenshoter : SessionInfo
{
    private readonly IJobSettings _jobSettings;

    /// <summary>
    /// Follows whichever item the settings currently hold, so it can change after construction.
    /// </summary>
    public override string ElementId
    {
        get
        {
            return _jobSettings.CurrentItem.Id;
        }
    }

    public SessionInfoScreenshoter([NotNull] IJobModel job, string pwd) : base(Project.SCREENSHOTER)
    {
        if (job == null)
        {
            throw new System.ArgumentNullException("job");
        }

        Pwd = pwd;

        _apiVersion = job.ApiVersion;
        if (IsV5)
        {
            ApiUrl = job.ApiUrl;
            InstanceName = job.InstanceName;
        }
        else
        {
            ApiUrl = job.ClientBaseUrl;
            InstanceName = LORREDORUrlParser.GetInstanceName(job.ClientBaseUrl);
        }

        if (string.IsNullOrEmpty(job.UserEmail))
        {
            throw new System.ArgumentNullException("UserEmail");
        }
        // A value of the form "prefix:user@host" keeps only "user@host"; with no colon or more
        // than one colon the whole value is kept.
        string[] formattedEmail = job.UserEmail.Split(':');
        if (formattedEmail.Length == 2)
        {
            UserEmail = formattedEmail[1];
        }
        else
        {
            UserEmail = job.UserEmail;
        }


        // Must be assigned before CheckValidity, because the base check reads ElementId through
        // these settings.
        _jobSettings = job.CurrentSettings;

        // True for every job type except Thumbnails.
        GuidelineContext = job.Type != JobType.Thumbnails;

        CheckValidity();
    }

    protected override void CheckValidity()
    {
        base.CheckValidity();
        if (string.IsNullOrEmpty(UserEmail))
        {
            throw new System.ArgumentNullException("UserEmail");
        }
        if (string.IsNullOrEmpty(Pwd))
        {
            throw new System.ArgumentNullException("Pwd");
        }
    }
}
