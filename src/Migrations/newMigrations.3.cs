using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
// ReSharper disable InconsistentNaming
namespace SignalBroker.Migrations
{
    /// <inheritdoc />
    public partial class newMigrations : Migration
    {
    }
}
