/*
 * Provides a fixed list of four database configurations for binding in the UI. They are held in an
 * observable collection, and each entry keeps the default "Databases" folder under the current
 * directory.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace FendeVel.Export.Classes;

public class DbLightConfigurations : ObservableCollection<DbLightConfiguration>
{
    /// <summary>
    /// Each read builds a new collection with four entries, so changes made to one returned
    /// collection are not seen by the next read.
    /// </summary>
    public static DbLightConfigurations Configurations
    {
        get
        {
            var collection = new DbLightConfigurations();
            if (collection.Count > 0) return collection;

            // The entries set only a name and a container file; two pairs share one container
            // file, and the express file name stays null.
            collection.Add(new()
                           {
                               Name = "WELVOTEC-100B (fdr)",
                               ContainerFileName = "WELVOTEC-95B_fdr380_params.xml"
                           });
            collection.Add(new()
                           {
                               Name = "WELVOTEC-100LR (fdr)",
                               ContainerFileName = "WELVOTEC-95B_fdr380_params.xml"
                           });
            collection.Add(new()
                           {
                               Name = "WELVOTEC-100B (acms)",
                               ContainerFileName = "WELVOTEC-95B_acms530_params.xml"
                           });
            collection.Add(new()
                           {
                               Name = "WELVOTEC-100LR (acms)",
                               ContainerFileName = "WELVOTEC-95B_acms530_params.xml"
                           });

            return collection;
        }
    }
}
