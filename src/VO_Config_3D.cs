/*
 * XML root vo_config_3d holding application options with a hidef flag, string-keyed access rules,
 * locales and user info.
 */
using System.Xml.Serialization;

[XmlRoot("vo_config_3d")]
public class VO_Config_3D 
{
	// App options

	public class Application
	{
		public bool hidef;
	}

	// Model

	public Application application;
	public SerializableDictionary<string, ACL_Rule> acl;
	public Locales_VO locales;
	public UserInfosV4 user;
}
