/*
 * Creates the agent's three SQLite tables when the migration is applied and drops them when it is
 * rolled back. Up builds AppDeployments, AppSettings and UpdateManagerHistory, and Down drops the
 * same three, so a change to one method needs the matching change in the other. Columns use SQLite
 * storage types: Guid and DateTime values are stored as TEXT, and the byte Application column is
 * stored as INTEGER.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValroVo.Agent.Provider.EntityFramework.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each deployment row is keyed by its Guid. Version, WorkDirectory and Entrypoint may
            // be null, but CreatedAt may not.
            migrationBuilder.CreateTable(
                name: "AppDeployments",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Application = table.Column<byte>(type: "INTEGER", nullable: false),
                    Version = table.Column<string>(type: "TEXT", nullable: true),
                    WorkDirectory = table.Column<string>(type: "TEXT", nullable: true),
                    Entrypoint = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppDeployments", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "AppSettings",
                columns: table => new
                {
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Application = table.Column<byte>(type: "INTEGER", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The key is composite, so one setting name can hold a separate value for each
                    // application. Adding the same name twice for the same application is
                    // rejected.
                    table.PrimaryKey("PK_AppSettings", x => new { x.Name, x.Application });
                });

            // DeploymentId is nullable and no foreign key is declared, so the database does not
            // check that a history row's deployment exists.
            migrationBuilder.CreateTable(
                name: "UpdateManagerHistory",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    DeploymentId = table.Column<Guid>(type: "TEXT", nullable: true),
                    Application = table.Column<byte>(type: "INTEGER", nullable: false),
                    CurrentVersion = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UpdateManagerHistory", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The tables are dropped in the order they were created. No foreign keys link them, so
            // that order does not matter.
            migrationBuilder.DropTable(
                name: "AppDeployments");

            migrationBuilder.DropTable(
                name: "AppSettings");

            migrationBuilder.DropTable(
                name: "UpdateManagerHistory");
        }
    }
}
