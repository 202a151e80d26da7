/*
 * Identity and metadata shared by every element: id, name, type, creator, and optional creation
 * and update dates.
 */
using System;

public interface IElement
{
    string Id
    {
        get;
    }

    string Name
    {
        get;
    }

    string Type
    {
        get;
    }

    string CreatorId
    {
        get;
    }

    DateTime? CreationDate
    {
        get;
    }

    DateTime? LastUpdateDate
    {
        get;
    }
}
