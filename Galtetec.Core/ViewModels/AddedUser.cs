/*
 * Plain data holder pairing a phone string with a name string.
 */
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Models;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels
{
    public class AddedUser
    {
        public string Phone { get; set; }
        public string Name { get; set; }
    }
}
