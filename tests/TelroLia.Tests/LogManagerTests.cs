/*
 * Checks that LogManager.Log appends a line to today's file under GlobalVariable.LogFolderPath\Log
 * in the form [timestamp][tag.callingMethod][number]: message.
 */
using System;
using System.IO;
using System.Linq;
using TelroLia.Managers;
using Xunit;

namespace TelroLia.Tests
{
    public class LogManagerTests
    {
        [Fact]
        public void LogAppendsFormattedLineToTodaysFile()
        {
            string marker = Guid.NewGuid().ToString();

            LogManager.Log("TestTag", marker);

            string file = Path.Combine($"{GlobalVariable.LogFolderPath}\\Log", $"{GlobalVariable.PageName}_{DateTime.Now:yyyyMMdd}.log");
            string line = File.ReadAllLines(file).Single(l => l.Contains(marker));
            Assert.Matches(@"^\[\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}:\d{4}\]\[TestTag\.LogAppendsFormattedLineToTodaysFile\]\[\d+\]: " + marker + "$", line);
        }
    }
}
