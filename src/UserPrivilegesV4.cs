using System;
using System.Collections.Generic;

// internal representation of the V4 user privileges
// it could be built from the user "instance.xml" configuration file
// or from a local "UserPrivileges.json" file

public class UserPrivilegesV4 : IUserPrivileges
{
    #region IUserPrivileges

    /// <summary>
    /// Get-only, so it can be set only in the constructor; it stays false unless a matching rule
    /// grants it.
    /// </summary>
    public bool OthersGuidelinesWriteEnabled
    {
        get;
    }

    public bool ItemCompositeCreationEnabled
    {
        get;
    }

    /// <summary>
    /// Updating composites is allowed exactly when creating them is.
    /// </summary>
    public bool ItemCompositeUpdateEnabled
    {
        get { return ItemCompositeCreationEnabled; }
    }

    #endregion


    #region Cross-platform serialization

    // To fit iOS's "no type inference" constraint, 
    // we can't rely on runtime serialization plugin,
    // we have to use interface-specific serializer
    public void Populate(string serializedSource)
    {
        throw new NotSupportedException();
    }

    #endregion


    #region Xml serialization

    public UserPrivilegesV4(string userRole, SerializableDictionary<string, ACL_Rule> configRules)
    {
        // With no role or no rules, every privilege stays false.
        if (string.IsNullOrEmpty(userRole) || configRules == null)
        {
            Logger.LogError("User role or ACL rules are undefined, will set default user privileges!");
            return;
        }

        var resourcesMap = new Dictionary<string, ACL_Rule>();
        foreach (var configRule in configRules)
        {
            var rule = configRule.Value;
            // Keeps only the user's role, and only the first rule per resource in enumeration
            // order; later duplicates are ignored.
            if ( rule.role != userRole || resourcesMap.ContainsKey(rule.resource) )
                continue;
            resourcesMap.Add(rule.resource,rule);
        }

        // Check APG privileges
        ACL_Rule apgRule;
        var hasApgRule = resourcesMap.TryGetValue("guideline", out apgRule);
        if (hasApgRule)
        {
            // Privileges are matched by dictionary value, not by key.
            OthersGuidelinesWriteEnabled = apgRule.privileges.ContainsValue("writeNotOwn");
        }
        else
        {
            // Without a guideline rule, OthersGuidelinesWriteEnabled stays false.
            Logger.LogError("Unable to find guideline resource in ACL rules, set access mode to read only mode!\n");
        }

        // Check 3D composite privileges
        ACL_Rule itemRule;
        var hasItemRule = resourcesMap.TryGetValue("item", out itemRule);
        if (hasItemRule)
        {
            ItemCompositeCreationEnabled = itemRule.privileges.ContainsValue("createCompositeObject");
        }
        else
        {
            Logger.LogError("Unable to find item resource in ACL rules, creating 3D composites won't be allowed!\n");
        }
    }

    #endregion
}
