using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// A project: its folders hold report collections, which inherit the project's attributes.
    /// </summary>
    public class Project
    {
        public int ProjectID { get; set; }

        public List<Folder> Folders { get; set; } = new();

        public List<AttributeValue> Attributes { get; set; } = new();

        /// <summary>
        /// For each report collection of the project, then its reports, then their items, drops
        /// the inherited attributes and inherits anew every attribute of the parent whose name the
        /// child does not set itself, then saves. aProgress is (done so far, total): each one
        /// reapplied counts on, and a percentage below 100 is reported through aWorker. Returns
        /// the new count; fails when no project has aProjectId.
        /// </summary>
        public static int ReapplyAttributeInheritance(CurrentUserEnvironment aEnvironment, Entities aEntities, int aProjectId, Tuple<int, int> aProgress, BackgroundWorker aWorker)
        {
            Project l_Project = aEntities.Projects.Include(p => p.Attributes).Single(p => p.ProjectID == aProjectId);
            List<ReportCollection> l_Collections = aEntities.ReportCollections.Include(c => c.Attributes)
                .Include(c => c.Reports).ThenInclude(r => r.Attributes)
                .Include(c => c.Reports).ThenInclude(r => r.ReportItems).ThenInclude(i => i.Attributes)
                .Where(c => c.Folder.ProjectID == aProjectId).ToList();
            int l_Count = aProgress.Item1;

            void Inherit(List<AttributeValue> aParent, List<AttributeValue> aChild)
            {
                foreach (AttributeValue l_Inherited in aChild.Where(a => a.IsInherited).ToList())
                {
                    aChild.Remove(l_Inherited);
                    aEntities.AttributeValues.Remove(l_Inherited);
                }
                foreach (AttributeValue l_Attribute in aParent.Where(p => !aChild.Any(c => c.Name == p.Name)).ToList())
                {
                    aChild.Add(new AttributeValue { Name = l_Attribute.Name, Value = l_Attribute.Value, IsInherited = true });
                }
                l_Count++;
                int l_Percent = aProgress.Item2 > 0 ? (int)Math.Round(100d * l_Count / aProgress.Item2) : 0;
                if (l_Percent < 100)
                {
                    aWorker?.ReportProgress(l_Percent);
                }
            }

            foreach (ReportCollection l_Collection in l_Collections)
            {
                Inherit(l_Project.Attributes, l_Collection.Attributes);
                foreach (Report l_Report in l_Collection.Reports)
                {
                    Inherit(l_Collection.Attributes, l_Report.Attributes);
                    foreach (ReportItem l_Item in l_Report.ReportItems)
                    {
                        Inherit(l_Report.Attributes, l_Item.Attributes);
                    }
                }
            }
            aEntities.SaveChanges();
            return l_Count;
        }
    }
}
