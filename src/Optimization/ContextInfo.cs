/*
 * Plain settable string properties for a data feed, an exchange, a resolution name and size id,
 * and a symbol.
 */
using System;

namespace Optimization
{
    public class ContextInfo
    {
        public String DataFeed { get; set; }
        public String Exchange { get; set; }
        public String ResolutionName { get; set; }
        public String ResolutionSizeId { get; set; }
        public String Symbol { get; set; }
    }
}
