using Configuration;
using Economy;

namespace Entities
{ 
    // Producable. This is an item that can be bought from productions.
    public interface IProducable
    {
        /// <summary>
        /// Producable offered by a production; Create builds the result once BuildTime has elapsed.
        /// </summary>
        string ID {get;}
        string Label {get;}
        string Description {get;}
        IconConfig IconConfig {get;}
        float BuildTime {get;}
        InGameResources Cost {get;}
        object Create (Components.Production production); 
    }
}
