/*
 * Checks what the plug-in sets up at start and when a project opens. The panel holds the expected
 * actions in a fixed order. Opening a project assigns the modules' properties to rooms, ducts and
 * windows. The guide button lets its exception reach the caller.
 */
using System;
using System.Linq;
using Renga.StandIn;
using Xunit;

namespace TalbeTra.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartPutsTheSeventeenActionsOnThePanelInOrder()
        {
            Run.Open("sample.json");
            // Compares the buttons' display names, in panel order, with the full list of
            // seventeen.
            Assert.Equal(new[]
            {
                "Руководство пользователя",
                "Воздухообмен. Экспорт в Климатсофт",
                "Воздухообмен. Импорт из Климатсофт",
                "Аэродинамика. Назначить начальную точку",
                "Аэродинамика. Назначить конечную точку",
                "Аэродинамика. Сбросить точки",
                "Аэродинамика. Выделить маршрут",
                "Аэродинамика. Экспорт в Климатсофт",
                "Найти объект по «Уникальный идентификатор»",
                "«Уникальный идентификатор» выделенного объекта",
                "Замена параметров экспорта",
                "Суммирование расходов",
                "Подбор сечений по скорости",
                "Обновление фасонных изделий",
                "Теплопритоки. Компас",
                "Теплопритоки. Назначить ориентацию окнам",
                "Теплопритоки. Экспорт в Климатсофт",
            }, Host.UI.PanelButtons.Select(b => b.DisplayName));
        }

        [Fact]
        public void OpeningAProjectRegistersTheModulesProperties()
        {
            var project = Run.Open("sample.json");
            // One property from each of three modules is checked, on rooms, ducts and windows.
            Assert.True(project.PropertyManager.IsPropertyAssignedToType(Modules.AirExchange.Properties.FlowInflow.Guid, Renga.EntityTypes.Room));
            Assert.True(project.PropertyManager.IsPropertyAssignedToType(Modules.ConsumptionsSumming.Properties.Speed.Guid, Renga.EntityTypes.Duct));
            Assert.True(project.PropertyManager.IsPropertyAssignedToType(Modules.HeatInflows.Properties.CardinalPointsOrientation.Guid, Renga.EntityTypes.Window));
        }

        /// <summary>The guide is opened through explorer, which Linux lacks: the exception reaches the host.</summary>
        [Fact]
        public void TheUsersGuideButtonLetsTheMissingExplorerThrough()
        {
            Run.Open("sample.json");
            // Trigger is called directly rather than through Run.Click, so there is no timer and
            // the exception comes straight to the test.
            Assert.ThrowsAny<Exception>(() => Host.UI.FindButton("Руководство пользователя").Trigger());
        }
    }
}
