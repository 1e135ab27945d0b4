/*
 * Contracts for registering the fragment host of a view model type, and for hosts that show a view
 * model request.
 */
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using System;

namespace Galtetec.Droid.Helpers
{
    public interface ICustomPresenter
    {
        void Register(Type viewModelType, IFragmentHost host);
    }

	public interface IFragmentHost
	{
		bool Show(MvxViewModelRequest request);
	}
}
