/*
 * Wraps a SubClausesObj for data binding. Text and Id read and write straight through to the
 * wrapped object and raise change notifications. Deletion is handed to the parent
 * BaseTaskViewModel, which receives the wrapped object.
 */
using MvvmCross.Core.ViewModels;
using Galtetec.Core.Models;

namespace Galtetec.Core.ViewModels
{
    public class SubclauseViewModel : MvxViewModel
    {
        private readonly SubClausesObj _subClausesObj;
        private string _text;
        private string _id;
        private MvxCommand _deleteCommand;
        private BaseTaskViewModel _parent;

        public SubclauseViewModel(SubClausesObj subClausesObj, BaseTaskViewModel parent) 
        {
            _subClausesObj = subClausesObj;
            _parent = parent;
        }
        
        /// <summary>
        /// Returns the wrapped text, so anything that displays this object as a string shows the
        /// subclause text.
        /// </summary>
        public override string ToString()
        {
            return _subClausesObj.text;
        }

        public string Text
        {
            get
            {
                return _subClausesObj.text;
            }
            set
            {
                // Writes change the wrapped object itself rather than a value held in this class.
                _subClausesObj.text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        public string Id
        {
            get
            {
                return _subClausesObj.id;
            }
            set
            {
                _subClausesObj.id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        public SubClausesObj SubClausesObj
        {
            get
            {
                return _subClausesObj;
            }
        }

        public IMvxCommand DeleteCommand
        {
            get
            {
               // A new command instance is built on each read of the property, and each instance
               // passes the same wrapped object to the parent.
               return new MvxCommand(() =>
                {
                    _parent.DoDeleteSubclauseCommand(SubClausesObj);
                });
            }
        }
    }
} 
