/*
 * Bundles a RoutePoint with a double weight into one mutable struct, which is copied on
 * assignment.
 */
using TalbeTra.Modules.Algorithms;

namespace TalbeTra.Modules.ConsumptionsSumming
{
    struct WeightNode
    {
        public RoutePoint RoutePoint;
        public double Weight;

        public WeightNode(RoutePoint routePoint, double weight) 
        {
            RoutePoint = routePoint;
            Weight = weight;
         }
    }
}
