namespace COLLADA_Unity {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.collada.org/2005/11/COLLADASchema")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.collada.org/2005/11/COLLADASchema", IsNullable=false)]
    public partial class COLLADA {
        
        private asset assetField;
        
        private object[] itemsField;
        
        private COLLADAScene sceneField;
        
        private extra[] extraField;
        
        private VersionType versionField;
        
        public asset asset {
            get {
                return this.assetField;
            }
            set {
                this.assetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("library_controllers", typeof(library_controllers))]
        [System.Xml.Serialization.XmlElementAttribute("library_effects", typeof(library_effects))]
        [System.Xml.Serialization.XmlElementAttribute("library_geometries", typeof(library_geometries))]
        [System.Xml.Serialization.XmlElementAttribute("library_images", typeof(library_images))]
        [System.Xml.Serialization.XmlElementAttribute("library_materials", typeof(library_materials))]
        [System.Xml.Serialization.XmlElementAttribute("library_nodes", typeof(library_nodes))]
        [System.Xml.Serialization.XmlElementAttribute("library_visual_scenes", typeof(library_visual_scenes))]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        public COLLADAScene scene {
            get {
                return this.sceneField;
            }
            set {
                this.sceneField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("extra")]
        public extra[] extra {
            get {
                return this.extraField;
            }
            set {
                this.extraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public VersionType version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        /// <summary>Parses a whitespace-separated list of values (the text form of a COLLADA list type).</summary>
        public static double[] ConvertDoubleArray(string arrayStr) {
            if (arrayStr == null) {
                return null;
            }
            string[] elements = arrayStr.Split(new char[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            double[] ret = new double[elements.Length];
            for (int i = 0; i < ret.Length; i++) {
                ret[i] = double.Parse(elements[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            return ret;
        }
        
        public static string ConvertFromDoubleArray(double[] array) {
            if (array == null) {
                return null;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < array.Length; i++) {
                if (i > 0) {
                    sb.Append(' ');
                }
                sb.Append(array[i].ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
        
        public static long[] ConvertLongArray(string arrayStr) {
            if (arrayStr == null) {
                return null;
            }
            string[] elements = arrayStr.Split(new char[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            long[] ret = new long[elements.Length];
            for (int i = 0; i < ret.Length; i++) {
                ret[i] = long.Parse(elements[i], System.Globalization.CultureInfo.InvariantCulture);
            }
            return ret;
        }
        
        public static string ConvertFromLongArray(long[] array) {
            if (array == null) {
                return null;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < array.Length; i++) {
                if (i > 0) {
                    sb.Append(' ');
                }
                sb.Append(array[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }
        
        public static bool[] ConvertBoolArray(string arrayStr) {
            if (arrayStr == null) {
                return null;
            }
            string[] elements = arrayStr.Split(new char[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            bool[] ret = new bool[elements.Length];
            for (int i = 0; i < ret.Length; i++) {
                ret[i] = System.Xml.XmlConvert.ToBoolean(elements[i]);
            }
            return ret;
        }
        
        public static string ConvertFromBoolArray(bool[] array) {
            if (array == null) {
                return null;
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < array.Length; i++) {
                if (i > 0) {
                    sb.Append(' ');
                }
                sb.Append(array[i] ? "true" : "false");
            }
            return sb.ToString();
        }
    }
}
