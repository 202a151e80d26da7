namespace LORREDOR.Displayer.VO.Model3D.Resource
{
	public class VO_Model3D_Resource_NMO : VO_Resource
	{
        // Used to download
		public string url;

        // Used to load in unity
		private string m_path = null;
		/// <summary>
		/// Path stays null until it is set, so check it before loading.
		/// </summary>
		public string Path
        {
            get
            {
                return m_path;
            }

            set
            {
                m_path = value;
            }
        }
    }
}
