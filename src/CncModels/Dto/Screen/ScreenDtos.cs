/*
 * Summary of a wall screen's setup: its title, its enabled flag, its workshop names and its number
 * of filters.
 */
using System.Collections.Generic;

namespace CncModels.Dto.Screen
{
    public class ScreenSummaryResponse
    {
        public string Title { get; set; }
        public int IsEnabled { get; set; }
        public List<string> Workshops { get; set; }
        public int FilterCount { get; set; }
    }
}
