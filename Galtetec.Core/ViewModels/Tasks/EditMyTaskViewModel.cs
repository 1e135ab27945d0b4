/*
 * Opens an existing task for editing. Init stores the task id, and Start loads that task, fills in
 * subclauses and author on a copy, then notifies the bound properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Galtetec.Core.Models;
using Galtetec.Core.Services;

namespace Galtetec.Core.ViewModels.Tasks
{
	public class EditMyTaskViewModel : BaseTaskViewModel
	{
		private readonly ISyncService _syncService;

		private string _id;

		public async void Init(TaskDetailParameters parameters)
		{
			_id = parameters.Id;
			await UpdateAuthor("");
		}


		public override async void Start()
		{
			base.Start();

			var data = await _syncService.GetTaskById(_id);
			// The JSON round trip produces an independent copy, so edits don't touch the object
			// returned by the sync service.
			var json = JsonConvert.SerializeObject(data);
			TaskEventData = JsonConvert.DeserializeObject<TaskEventData>(json);

			Subclauses = new ObservableCollection<SubclauseViewModel>(TaskEventData.subclauses.Select(s => { return new SubclauseViewModel(s, this); }));

			// The author is "Me" for your own tasks; otherwise the scheduler's contact name, left
			// unchanged if no contact is found.
			if (TaskEventData.scheduler == GaltetecSingletone.Profile.id)
			{
				Author = Properties.Strings.Me;
			}
			else
			{
				var contact = await _syncService.GetUserById(TaskEventData.scheduler);
				if (contact != null)
				{
					Author = contact.Name;
				}
			}

			RaisePropertyChanged(() => Title);
			RaisePropertyChanged(() => Subclauses);
			RaisePropertyChanged(() => BeginDate);
			RaisePropertyChanged(() => EndDate);
			RaisePropertyChanged(() => ActivityTime);
		}

		public EditMyTaskViewModel(ISyncService syncService)
		{
			_syncService = syncService;
		}
	}
}
