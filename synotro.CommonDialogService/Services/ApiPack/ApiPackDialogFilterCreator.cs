/*
 * Turns a pipe-separated filter string into Code Pack dialog filters, reading the parts in pairs:
 * display name, then extension list.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace synotro.CommonDialogService.Services.ApiPack
{
    public class ApiPackDialogFilterCreator
    {
        internal static List<CommonFileDialogFilter> Create(string filter)
        {
            var filterlist = filter.Split('|').ToList();
            if(filterlist.Count() %2 !=0)
            {
                throw new ArgumentException("Filterの設定が間違っています。");
            }
            var filters = new List<CommonFileDialogFilter>();
            // For example "Text|*.txt|All|*.*" gives two filters, Text with *.txt and All with
            // *.*.
            for (var i = 0; i < filterlist.Count(); i += 2)
            {
                filters.Add(new CommonFileDialogFilter(filterlist[i], filterlist[i + 1]));
            }


            return filters;
        }
    }
}
