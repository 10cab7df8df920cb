namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// A named value owned by a project, report collection, report or report item; IsInherited
    /// marks a copy of a parent's attribute.
    /// </summary>
    public class AttributeValue
    {
        public int AttributeValueID { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public bool IsInherited { get; set; }
    }
}
