/*
 * Tests the workout and plan library queries on a fresh test database: filtering, sorting, paging
 * and total counts. The workout helper sets Updated to now plus id days, so a higher id means a
 * later update.
 */
using Rhino.ZalriTra.Model;
using Rhino.ZalriTra.Services;
using System;
using System.Linq;
using Xunit;

namespace Rhino.ZalriTra.Tests
{
    public class LibraryServiceTests
    {
        /// <summary>
        /// Ticks are seconds: 4000 ticks is shown below as 01:06:40.
        /// </summary>
        static Workout Workout(int id, string name, int ticks, bool isPublic = true, int memberId = 1) =>
            new Workout { Id = id, Name = name, TotalTicks = ticks, IsActive = 1, IsPublic = isPublic, MemberId = memberId, Updated = DateTime.Now.AddDays(id) };

        [Fact]
        public void WorkoutLibraryIsFilteredSortedAndPaged()
        {
            TestDatabase.Create();
            var service = new WorkoutService();
            service.AddOrUpdate(Workout(1, "Sweet spot", 1200));
            service.AddOrUpdate(Workout(2, "Long ride", 2400));
            service.AddOrUpdate(Workout(3, "Threshold", 4000));
            // The only private workout, owned by member 9, the user who runs the queries.
            service.AddOrUpdate(Workout(4, "My own", 2000, isPublic: false, memberId: 9));
            var user = new t_user { Id = 9, FTP = 200 };

            var all = service.GetAllTrainingPlanDataAndGZ(user, 0, 2);
            // TotalCount counts the three public workouts even though the page holds two.
            Assert.Equal(3, all.TotalCount);
            // By default, newest update first. Ids 3 and 2 have the latest Updated values and fill
            // the page of two.
            Assert.Equal(new[] { 3, 2 }, all.Select(w => w.id));

            var byTime = service.GetAllTrainingPlanDataAndGZ(user, 0, 10, sort: "时长", sortRule: "asc", times: new[] { "≤30", "60-90" });
            // With times "≤30" and "60-90" in minutes, 1200 s (20 min) and 4000 s (about 66.7 min)
            // match, while 2400 s (40 min) falls between the buckets. Ascending duration puts 1
            // before 3.
            Assert.Equal(new[] { 1, 3 }, byTime.Select(w => w.id));
            Assert.Equal("01:06:40", byTime[1].Duration);

            Assert.Equal(new[] { 2 }, service.GetAllTrainingPlanDataAndGZ(user, 0, 10, name: "Long").Select(w => w.id));
            // isCreated returns the user's own workouts, here the private one of member 9.
            Assert.Equal(new[] { 4 }, service.GetAllTrainingPlanDataAndGZ(user, 0, 10, isCreated: true).Select(w => w.id));
        }

        [Fact]
        public void PlanListHoldsOnlyPublishedPublicPlans()
        {
            TestDatabase.Create();
            var service = new PlanService();
            service.Add(new Plan { Id = 1, Name = "Base", IsPublic = true, State = PlanState.Complete, Updated = DateTime.Now });
            service.Add(new Plan { Id = 2, Name = "Climb", IsPublic = true, State = PlanState.Complete, IsRecommend = true, Updated = DateTime.Now.AddDays(-1) });
            service.Add(new Plan { Id = 3, Name = "Draft", IsPublic = true, State = PlanState.Edited });
            service.Add(new Plan { Id = 4, Name = "Gone", IsPublic = true, State = PlanState.Complete, IsDeleted = true });
            service.Add(new Plan { Id = 5, Name = "Mine", State = PlanState.Complete });

            var list = service.GetList(0, 10);

            // Only plans 1 and 2 are public, Complete and not deleted. The draft, the deleted plan
            // and the non-public plan 5 are all left out.
            Assert.Equal(2, list.TotalCount);
            // Plan 2 comes first although it was updated a day before plan 1, so the order is not
            // by update time alone. Plan 2 is the one marked IsRecommend.
            Assert.Equal(new[] { 2, 1 }, list.Select(p => p.Id));
            Assert.Equal(new[] { 1 }, service.GetList(0, 10, name: "Bas").Select(p => p.Id));
        }
    }
}
