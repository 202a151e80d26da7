/*
 * Base element whose Id, Type and Name properties return their fields trimmed, null staying null;
 * CreationDate and LastUpdateDate are never assigned, so null.
 */
using System;

public class VO_Element : IElement
{
	public string id;
	public string type;
	public string name;
	public string creatorEmail;

	public string Id { get { return id?.Trim(); } }
	public virtual string Type { get { return type?.Trim(); } }
	public string Name { get { return name?.Trim(); } }

	public string CreatorId { get { return creatorEmail?.Trim(); } }
	public DateTime? CreationDate { get; }
	public DateTime? LastUpdateDate { get; }
}
