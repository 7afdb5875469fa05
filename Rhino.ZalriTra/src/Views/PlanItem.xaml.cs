/*
 * Shows one plan entry and lets its owner delete it or make it public. When a Plan arrives as the
 * data context, the item shows the delete button only for the current user's own plans. It shows
 * the publish button only for owned plans that are complete and still private, and shows a
 * recommended tag when the plan is flagged. Deleting goes through the plan service and then
 * broadcasts the plan id so other listeners can react. Publishing saves the plan locally before
 * the async publish call.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Rhino.ZalriTra.Views
{
    /// <summary>
    /// PlanItem.xaml 的交互逻辑
    /// </summary>
    public partial class PlanItem : View
    {
        /// <summary>
        /// Set on each data context change and used by both click handlers, which assume a Plan was
        /// bound.
        /// </summary>
        private Plan plan;
        private readonly PlanService _planService;
        public PlanItem()
        {
            InitializeComponent();
            _planService = new PlanService();

            this.DataContextChanged += PlanItem_DataContextChanged;
        }

        private void PlanItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.plan = this.DataContext as Plan;
            if (this.plan == null)
            {
                return;
            }
            if (plan.MemberId == PubCommData.CurrentUser.Id)
            {
                btnDel.Visibility = Visibility.Visible;
                if (plan.State == PlanState.Complete && !plan.IsPublic)
                {
                    btnPublic.Visibility = Visibility.Visible;
                }
            }
            if (plan.IsRecommend)
            {
                this.tbRecommend.Visibility = Visibility.Visible;
            }
        }

        private async void BtnDel_Click(object sender, RoutedEventArgs e)
        {
            var confirmRes = this.ShowConfirmMsg(View.GetLang("Common.ConfirmDelete"), View.GetLang("Common.DeleteBtn"));
            if (!confirmRes)
            {
                return;
            }

            // The delete event is published only after the delete and sync have finished.
            await _planService.DeleteAndSync(this.plan);
            EventAggregator.GetEvent<DeletePlanEvent>().Publish(this.plan.Id);
        }

        private async void BtnPublic_Click(object sender, RoutedEventArgs e)
        {
            bool confirmRes = this.ShowConfirmMsg("确定要公开当前计划吗？");
            if (confirmRes)
            {
                plan.IsPublic = true;
                // The plan is stamped and saved locally first, and the same Updated value is
                // passed to the publish call so both carry one timestamp.
                plan.Updated = DateTime.Now;

                this._planService.Update(plan);

                await _planService.PublicAsync(plan.Id, plan.Updated);


                ShowMsg(View.GetLang("Common.SaveSuccessMsg"));

                // Hidden after success because the plan is now public, which matches the condition
                // in the data context handler.
                btnPublic.Visibility = Visibility.Collapsed;
            }
        }
    }
}
