using IDEA.CommonModels;
using IDEA.CommonModels.Interfaces;
using IDEA.CommonModels.Extensions;
using IDEA.CommonModels.TestRuns.Transport;
using IDEA.CommonModels.Utilities;
using IDEA.Databases.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Serilog;
using IDEA.TestRuns.DB;

namespace IDEA.TestRuns.Services
{
    public class TestRunDatabaseService: TestRunDbContext, ITEUserManager
    {
        public TestRunDatabaseService(): base()
        {
        }

        public static TestRunDatabaseService GetLazyLoadedDatabase(bool enableProxy = false)
        {
            var result = new TestRunDatabaseService
            {
                Configuration =
                {
                    LazyLoadingEnabled = true,
                    ValidateOnSaveEnabled = false,
                    AutoDetectChangesEnabled = false
                }
            };
            
            if(!enableProxy)
            {
                result.Configuration.ProxyCreationEnabled = false;
            }

            return result;
        }

        public Tester CreateTester(string name, string serialNumber, string prodLine, DbNameAddConditions conditions = null)
        {
            return this.CreateTester(new TransportTesterDefinition(name, serialNumber, prodLine), conditions);
        }

        /// <summary>
        /// If there is a database entry for tester with same name, serial code and production line, return a reference to it.
        /// Otherwise, return a reference to a new database entry.
        /// </summary>
        /// <param name="testerDescriptor"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public Tester GetOrRegisterTester(ITesterDefinition testerDescriptor, DbNameAddConditions conditions = null)
        {
            Tester dbTester = this.GetTester(testerDescriptor);
            if(dbTester != null)
            {
                return dbTester;
            }
            return this.CreateTester(testerDescriptor, conditions);
        }

        /// <summary>
        /// Registers a new tester in this context's memory (doesn't commit to database yet). Always creates a new tester regardless whether there exists already one with same name, serial code or production line.
        /// </summary>
        /// <param name="testerDescriptor"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public Tester CreateTester(ITesterDefinition testerDescriptor, DbNameAddConditions conditions = null)
        {
            if (testerDescriptor == null)
                throw new ArgumentNullException(nameof(testerDescriptor));

            var newTester = new Tester(testerDescriptor, this.GetIndexValue<Tester>());
            newTester.Name = newTester.Name?.Trim() ?? string.Empty;
            newTester.SerialNumber = newTester.SerialNumber?.Trim() ?? string.Empty;
            newTester.ProductionLine = newTester.ProductionLine?.Trim() ?? string.Empty;

            if (conditions == null)
            {
                conditions = DbNameAddConditions.DefaultConditions;
            }

            if(conditions.ValidateName)
            {
                Testers.Local.SetValidName(newTester);
            }

            if(conditions.AddToDbContext)
            {
                Testers.Add(newTester);
            }
            
            return newTester;
        }

        public bool ContainsTester(ITesterDefinition descriptor)
        {
            return this.GetTester(descriptor) != null;
        }

        /// <summary>
        /// Tries to find a tester registered in the database that matches name, production line and serial number of the given descriptor.
        /// If the parameter is malformed (ie null), an exception is thrown.
        /// If there is no match, NULL is returned.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <returns></returns>
        public Tester GetTester(ITesterDefinition descriptor)
        {
            if (descriptor == null)
                throw new ArgumentNullException(nameof(descriptor));

            Testers.Load();

            if (Testers.Local.Count == 0)
            {
                return null;
            }

            var dbTester = Testers.Local.FirstOrDefault(m => m.Equals(descriptor));
            return dbTester;
        }

        /// <summary>
        /// Returns all the registered <see cref="Tester"/>s that meet the name, serial number and production line conditions.
        /// Conditions are optional, so if not set, there is no condition on that property.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="serialNumber"></param>
        /// <param name="productionLine"></param>
        /// <returns></returns>
        public List<Tester> GetTesters(string name = null, string productionLine = null, string serialNumber = null)
        {
            Testers.Load();
            var result = Testers.Local.ToList();

            if (!string.IsNullOrEmpty(name))
            {
                result = result.Where(m => m.Name.Equals(name)).ToList();
            }

            if (!string.IsNullOrEmpty(productionLine))
            {
                result = result.Where(m => m.ProductionLine.Equals(productionLine)).ToList();
            }

            if (!string.IsNullOrEmpty(serialNumber))
            {
                result = result.Where(m => m.SerialNumber.Equals(serialNumber)).ToList();
            }

            return result;
        }

        public void DeleteTester(Tester testerToDelete)
        {
            if(testerToDelete == null)
            {
                throw new ArgumentNullException(nameof(testerToDelete));
            }
            this.Testers.Remove(testerToDelete);
        }

        /* *************************************************
         * Finished with testers methods region.
         * 
         * From here on, scripts methods region begins.
         * 
         * *************************************************/

        public ServerScript GetOrCreateScript(string name, DbNameAddConditions conditions = null)
        {            
            var script = GetScript(name);
            if (script != null)
            {
                return script;
            }            
            return CreateScript(name, conditions);
        }

        /// <summary>
        /// Returns a new <see cref="ServerScript"/>, added to the database context when the conditions ask for it.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private ServerScript CreateScript(string name, DbAddConditions conditions = null)
        {
            if(string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"'{nameof(name)}' cannot be null or whitespace.", nameof(name));
            }            
            var script = new ServerScript(name, this.GetIndexValue<ServerScript>());            

            if(conditions == null)
            {
                conditions = DbNameAddConditions.DefaultConditions;
            }            

            if (conditions.AddToDbContext)
            {
                Scripts.Add(script);
            }
            return script;
        }

        public ServerScript GetScript(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException($"'{nameof(name)}' cannot be null or whitespace.", nameof(name));
            }

            Scripts.Load();

            if (Scripts.Local.Count == 0)
            {
                return null;
            }
            var script = Scripts.Local.FirstOrDefault(m => m.Equals(name));
            return script;
        }

        public void DeleteScript(ServerScript script)
        {
            if (script == null)
            {
                throw new ArgumentNullException(nameof(script));
            }
            Scripts.Remove(script);
        }

        /* ************************************************
         * Finished with tested models methods region.
         * 
         * From here on, test runs methods region begins.
         * 
         * ************************************************/

        public ServerTestRun CreateTestRun(Tester tester, ServerScript script, ITETestRun testRun, DbAddConditions conditions = null)
        {
            if(tester == null)
            {
                throw new ArgumentNullException(nameof(tester));
            }
            if(script == null)
            {
                throw new ArgumentNullException(nameof(script));
            }
            if(testRun == null)
            {
                throw new ArgumentNullException(nameof(testRun));
            }

            if(conditions==null)
            {
                conditions = DbAddConditions.DefaultConditions;
            }            

            var newTestRunEntry = new ServerTestRun(testRun, tester.Id, script.Id, this.GetIndexValue<ServerTestRun>())
            {
                Tester = tester,
                Script = script
            };

            if(conditions.AddToDbContext)
            {
                this.TestRuns.Add(newTestRunEntry);
            }
            
            this.CreateStepResults(newTestRunEntry, testRun.StepResults, conditions);
            
            return newTestRunEntry;            
        }

        private void CreateStepResults(ServerTestRun testRun, IEnumerable<ITEStepResult> stepResults, DbAddConditions conditions = null)
        {
            if(testRun == null)
            {
                throw new ArgumentNullException(nameof(testRun));
            }
            if( stepResults == null)
            {
                throw new ArgumentNullException(nameof(stepResults));
            }
            if(!stepResults.Any())
            {
                return;
            }
            var rootResult = stepResults.SingleOrDefault(r => r.Parent == null);
            if(rootResult == null)
            {
                throw new InvalidOperationException("More or less than one root step result.");
            }
            this.AddStepResultsRecursive(testRun, rootResult, conditions, null);
        }

        private ServerStepResult AddStepResultsRecursive(ServerTestRun testRun, ITEStepResult stepResult, DbAddConditions conditions, ServerStepResult parent = null)
        {
            var newEntry = new ServerStepResult(stepResult, testRun.Id, this.GetIndexValue<ServerStepResult>())
            {
                TestRun = testRun
            };
            testRun.StepResults.Add(newEntry);

            if (parent != null)
            {
                newEntry.Parent = parent;
                newEntry.ParentId = parent.Id;
            }

            if(conditions.AddToDbContext)
            {
                this.StepResults.Add(newEntry);
            }            

            if(stepResult.Children == null || !stepResult.Children.Any())
            {
                return newEntry;
            }

            foreach(var child in stepResult.Children)
            {
                newEntry.Children.Add(this.AddStepResultsRecursive(testRun, child, conditions, newEntry));
            }

            return newEntry;
        }

        public FullTestRunQueryResponse GetUnitTestRuns(string barcode)
        {
            if(string.IsNullOrWhiteSpace(barcode))
            {
                throw new ArgumentException($"'{nameof(barcode)}' cannot be null or whitespace", nameof(barcode));
            }
            barcode = barcode.Trim();
            var queryRequest = new TestRunQueryRequest()
            {
                ComplexConditions = new TestRunFilterConditions(null, null, null, TestResultType.Any)
                {
                    Barcode = barcode
                }
            };
            var serverQueryResult = this.GetTestRuns(queryRequest);
            var list = new List<CompleteTestRunQueryResult>();
            foreach (var serverTestRun in serverQueryResult)
            {
                list.Add(new CompleteTestRunQueryResult
                {
                    TestRun = new TestRunQueryResult(serverTestRun),
                    StepResults = new StepResultQueryResponse(serverTestRun.StepResults.ToList())
                });
            }
            return new FullTestRunQueryResponse(list);
        }

        public TestRunQueryResult GetLastFailedTestRun(string barcode)
        {
            return this.GetLastTestRun(barcode, false);
        }

        public TestRunQueryResult GetLastPassedTestRun(string barcode)
        {
            return this.GetLastTestRun(barcode, true);
        }

        public TestRunQueryResult GetLastTestRun(string barcode, bool result)
        {
            if (string.IsNullOrWhiteSpace(barcode))
            {
                throw new ArgumentException($"'{nameof(barcode)}' cannot be null or whitespace", nameof(barcode));
            }
            barcode = barcode.Trim();

            var query = this.TestRuns.Where(tr => tr.Passed.Equals(result) && string.Equals(tr.Barcode.Trim(), barcode));
            if (!query.Any())
            {
                return null;
            }
            
            return new TestRunQueryResult(query.OrderByDescending(tr => tr.StartTime).First());
        }

        public List<ServerTestRun> GetTestRuns(TestRunQueryRequest queryRequest)
        {
            try
            {
                if (queryRequest == null)
                {
                    throw new ArgumentNullException(nameof(queryRequest));
                }   

                var result = this.TestRuns.ToList();

                // --- Filtering by dates ---

                var initialDateTime = queryRequest.DateFrom;
                var finalDateTime = queryRequest.DateTo?.AddDays(1);
                if (initialDateTime != null)
                {
                    result = result.Where(tr => tr.StartTime.CompareTo(initialDateTime) >= 0).ToList();
                }
                if (finalDateTime != null)
                {
                    result = result.Where(tr => tr.EndTime.CompareTo(finalDateTime) <= 0).ToList();
                }

                // --- Filtering by conditions ---

                var filterConditions = queryRequest.ComplexConditions ?? TestRunFilterConditions.DefaultTestRunConditions;

                if (filterConditions.ResultType != TestResultType.Any)
                {
                    var desiredResult = filterConditions.ResultType == TestResultType.Pass;
                    result = result.Where(tr => tr.Passed == desiredResult).ToList();
                }

                if (!string.IsNullOrWhiteSpace(filterConditions.ModelName))
                {
                    result = result.Where(tr => tr.ScriptName.Equals(filterConditions.ModelName)).ToList();
                }
                if (!string.IsNullOrWhiteSpace(filterConditions.Barcode))
                {
                    result = result.Where(tr => string.Equals(tr.Barcode, filterConditions.Barcode)).ToList();
                }

                var testerDescriptor = filterConditions.Tester;
                if(filterConditions.Tester != null)
                {
                    var tester = this.GetTesters(testerDescriptor.Name, testerDescriptor.ProductionLine, testerDescriptor.SerialNumber);
                    if (tester != null && tester.Count>0)
                    {
                        HashSet<int> desiredTestersIds = tester.Select(t => t.Id).ToHashSet();
                        result = result.Where(tr=> desiredTestersIds.Contains(tr.TesterId)).ToList();
                    }
                    else
                    {
                        Console.WriteLine("Could not define a valid tester with the given data. Tester filter is omitted.");
                    }                    
                }                

                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("An error occurred getting test runs results: " + e.Message);
                throw;
            }
        }

        public void DeleteTestRun(ServerTestRun testRunToDelete)
        {
            if(testRunToDelete == null)
            {
                throw new ArgumentNullException(nameof(testRunToDelete));
            }
            this.TestRuns.Remove(testRunToDelete);
        }

        public Scrap CreateScrapUnit(DateTime dateTime, string barcode, DbAddConditions conditions = null)
        {
            if(string.IsNullOrWhiteSpace(barcode))
            {
                throw new ArgumentException($"'{nameof(barcode)}' cannot be null or whitespace.", nameof(barcode));
            }
            if(conditions == null)
            {
                conditions = DbAddConditions.DefaultConditions;
            }

            barcode = barcode.Trim();
            var newScrapUnit = new Scrap(dateTime, barcode, this.GetIndexValue<Scrap>());
            if(conditions.AddToDbContext)
            {
                this.ScrapUnits.Add(newScrapUnit);
            }
            
            return newScrapUnit;
        }        

        /// <summary>
        /// Tells whether some scrap unit barcode contains what the given string says.
        /// </summary>
        /// <param name="barcodeChunk"></param>
        /// <returns></returns>
        public bool IsScrapUnit(string barcodeChunk)
        {
            if(string.IsNullOrWhiteSpace(barcodeChunk))
            {
                throw new ArgumentException($"'{nameof(barcodeChunk)}' cannot be null or whitespace.", nameof(barcodeChunk));
            }
            barcodeChunk = barcodeChunk.Trim();
            return this.ScrapUnits.Any(su => su.Barcode.Contains(barcodeChunk));
        }

        /// <summary>
        /// Returns all Scrap Units that apply to the given filtered request (at the moment only testing barcode whether contains<br/>
        /// the request query string or not).
        /// </summary>
        public ScrapUnitQueryResponse GetScrapUnits(ScrapUnitQueryRequest scrapQueryRequest)
        {
            if (scrapQueryRequest == null)
            {
                throw new ArgumentNullException(nameof(scrapQueryRequest));
            }
            if (string.IsNullOrWhiteSpace(scrapQueryRequest.BarcodeChunk))
            {
                throw new ArgumentException("'Barcode string cannot be null or whitespace.", nameof(scrapQueryRequest));
            }

            return new ScrapUnitQueryResponse(this.ScrapUnits.Where(su => su.Barcode.Contains(scrapQueryRequest.BarcodeChunk.Trim())).ToList());
        }

        public void DeleteScrapUnit(Scrap scrapUnit)
        {
            if(scrapUnit == null)
            {
                throw new ArgumentNullException(nameof(scrapUnit));
            }
            this.ScrapUnits.Remove(scrapUnit);
        }

        public ServerUser CreateUser(ITEUser user, DbNameAddConditions conditions = null)
        {
            if(user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            if (conditions == null)
            {
                conditions = DbNameAddConditions.DefaultConditions;
            }

            user.Id = this.GetIndexValue<ServerUser>();
            var serverUser = user as ServerUser ?? new ServerUser(user);
            if (conditions.ValidateName)
            {
                serverUser.Name = NameDataUtlities.GetValidName(Users.Local.Select(u => u.Name), user.Name);
            }

            if(conditions.AddToDbContext)
            {
                this.Users.Add(serverUser);
            }            

            return serverUser;
        }
        private void RemoveUser(ServerUser userToRemove)
        {
            if(userToRemove == null)
            {
                throw new ArgumentNullException(nameof(userToRemove));
            }

            Users.Remove(userToRemove);
        } 

        /**********************************************
         * 
         * From here on, users methods region begins.
         * 
         * ********************************************/ 

        public void CreateIUser(ITEUser newUser)
        {
            this.CreateUser(newUser);
        }
        public void RemoveIUser(int userId)
        {
            var serverUser = Users.Find(userId);
            if (serverUser != null)
            {
                this.RemoveUser(serverUser);
            }
        }

        public List<ITEUser> GetUsers()
        {
            return this.Users.ToList<ITEUser>();
        }

        public void UpdateUserData(ITEUser newData)
        {
            if(newData == null)
            {
                throw new ArgumentNullException(nameof(newData));
            }

            var serverUser = Users.Find(newData.Id);
            if (serverUser == null)
            {
                throw new InvalidOperationException($"Could not find a valid user with Id \"{newData.Id}\"");
            }

            serverUser.SetData(newData);
        }
        public void SaveContextChanges()
        {
            this.SaveChanges();
        }

        /**************************************************
         * 
         * From here on, DB creation methods region begins.
         *
         * ************************************************/

        /// <summary>
        /// Checks if database migration has been already deployed. Applies the pending migrations if database was not up to date.<br/>
        /// </summary>
        public static void ApplyPendingMigrations()
        {
            try
            {
                foreach (var migration in ApplyPendingMigrationsBase())
                {
                    Log.Warning("Migration '{DbMigration}' was applied", migration);
                }
            }
            catch(Exception e)
            {
                Log.Error(e, "Could not check test run DB migrations.");
            }           
            
        }

        private static IEnumerable<string> ApplyPendingMigrationsBase()
        {
            var builder = new DbContextOptionsBuilder<TestRunDbContext>();
            builder.UseMySQL(GetConnectionString(ConnSettingNameStr));

            using (var db = new TestRunDbContext(builder.Options))
            {
                var pendingMigrations = db.Database.GetPendingMigrations();
                if (pendingMigrations.Any())
                {
                    db.Database.Migrate();
                }
                return pendingMigrations;
            }
        }
    }
}
