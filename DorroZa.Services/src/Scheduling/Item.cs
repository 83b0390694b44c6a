/*
 * Bundles a schedule with its action and run options for the engine to order and dispatch.
 */
using System;

namespace DorroZa.Services.Scheduling
{
    public class Item
    {
        public ISchedule Schedule { get; set; }
        public Action Action { get; set; }
        public RunOptions RunOptions { get; set; }
    }
}
