/*
 * Exception for a route of zero length. Its message includes the route's unique id so the user can
 * find and delete or edit that route.
 */
using System;

namespace TalbeTra.Modules.Algorithms
{
    class ZeroLengthRouteException : Exception
    {
        public ZeroLengthRouteException(Guid routeUniqueId) : base("В модели обнаружена трасса с нулевой длиной (возможно, у трассы совпадают точки конца и начала).\n" +
            $"Чтобы продолжить, удалите или отредактируйте трассу с ID {routeUniqueId}, задав ненулевое расстояние.")
        {
        }
    }
}
