/*
 * Holds the quality-of-service terms of a job, namely a deadline, a budget with the amount spent,
 * an optimization strategy and work-unit counts, and derives remaining budget, work and time from
 * them. The string constants name the keys through which SetProperties and GetProperties move a
 * subset of these values in and out of a string dictionary. The class is marked for both binary
 * and XML serialization, and the ReadOnly and Browsable attributes shape how a property grid shows
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Valdero.Entity
{
    [Serializable]
    [XmlRoot("qos")]
    public sealed class QoS
    {
        /// <summary>
        /// Dictionary keys under which SetProperties and GetProperties exchange values.
        /// </summary>
        public const string QOS_DEADLINE = "deadline";
        public const string QOS_BUDGET = "budget";
        public const string QOS_OPTIMIZATION = "optimization";
        public const string QOS_BUDGET_CONSUMPTION = "budgetSpent";
        public const string QOS_UNIT_COMPLETED = "workCompleted";
        public const string QOS_NODE_REQUIREMENT = "nodeRequirement";

        /// <summary>
        /// Lists the five keys those two methods handle; passing it to GetProperties returns all
        /// five values.
        /// </summary>
        public static string[] ALL_PROPERTIES = { QOS_DEADLINE, QOS_BUDGET, QOS_OPTIMIZATION, QOS_BUDGET_CONSUMPTION, QOS_UNIT_COMPLETED };

        /// <summary>
        /// DateTime.MaxValue stands for no deadline; with it TimeRemaining is very large rather
        /// than negative.
        /// </summary>
        private DateTime deadline = DateTime.MaxValue;

        private double budget = 0;
        private double spending;

        private OptimizationStrategy strategy = OptimizationStrategy.COST_OPTIMIZATION;

        /// <summary>
        /// Defaults to one hour.
        /// </summary>
        private TimeSpan _averageTaskExecutionTime = new TimeSpan(1, 0, 0);


        /// <summary>
        /// Represents the total number of Units.
        /// </summary>
        private int totalTasks = 0;

        /// <summary>
        /// Represents the scheduled number of tasks
        /// </summary>
        private int _scheduledTasks = 0;

        private int finishedTasks = 0;
        private NodeRequirement _requirement;

        [ReadOnly(true)]
        public double BudgetSpent
        {
            get { return spending; }
            set { spending = value; }
        }

        [ReadOnly(true)]
        public double BudgetRemaining
        {
            // Not clamped: spending above the budget gives a negative result, for example a budget
            // of 100 with 130 spent gives -30.
            get { return budget - spending; }
        }

        public DateTime Deadline
        {
            get
            {
                return deadline;
            }
            set
            {
                deadline = value;
            }
        }

        public double Budget
        {
            get
            {
                return budget;
            }
            set
            {
                // A negative value is ignored and the previous budget kept, without an exception.
                if (value >= 0)
                    this.budget = value;
            }
        }

        public OptimizationStrategy OptimizationStrategy
        {
            get
            {
                return strategy;
            }
            set
            {
                strategy = value;
            }
        }


        [Browsable(false)]
        public TimeSpan AverageTaskExecutionTime
        {
            get { return _averageTaskExecutionTime; }
            set { _averageTaskExecutionTime = value; }
        }
        
        [Browsable(false)]
        public int TotalWork
        {
            get
            {
                return totalTasks;
            }
            set
            {
                totalTasks = value;
            }
        }

        public int ScheduledTasks
        {
            get
            {
                return _scheduledTasks;
            }
            set
            {
                _scheduledTasks = value;
            }
        }

        [Browsable(false)]
        public int WorkCompleted
        {
            get
            {
                return finishedTasks;
            }
            set
            {
                finishedTasks = value;
            }
        }

        [ReadOnly(true)]
        public int WorkRemaining
        {
            get
            {
                // Example: 40 total and 25 completed leave 15; the result goes negative if more
                // are reported completed than the total.
                return TotalWork - WorkCompleted;
            }
        }

        [ReadOnly(true)]
        public TimeSpan TimeRemaining
        {
            get
            {
                // Recomputed from the clock on each read and negative once the deadline has
                // passed.
                return Deadline.Subtract(DateTime.Now);
            }
        }

        public NodeRequirement NodeRequirement
        {
            get
            {
                return _requirement;
            }
            set
            {
                _requirement = value;
            }
        }


        /// <summary>
        /// Keeps all field defaults; XML serialization through XmlSerializer needs this public
        /// parameterless constructor.
        /// </summary>
        public QoS()
            : base()
        {

        }

        public QoS(DateTime deadline, double budget, int totalNumberOfUnits)
            : base()
        {
            // Zero units and a zero budget are accepted; only negative values throw.
            if (totalNumberOfUnits < 0)
            {
                throw new ArgumentException("Total number of units must be greater than zero.");
            }

            if (budget < 0)
            {
                throw new ArgumentException("Budget must be greater than zero");
            }

            // The deadline must be strictly after the current time.
            if (deadline.CompareTo(DateTime.Now) <= 0)
            {
                throw new ArgumentException("The deadline must be later than current date time.");
            }

            this.deadline = deadline;
            this.budget = budget;
            this.totalTasks = totalNumberOfUnits;
        }

        /// <summary>
        /// Set Qos Properties by Propertyies List
        /// </summary>
        public void SetProperties(Dictionary<string, string> properties)
        {
            // Keys are applied in order; a value that fails to parse throws, the empty catch
            // swallows it, and that key and all later ones are skipped while earlier ones stay
            // applied. Missing keys and a null dictionary leave the fields unchanged.
            try
            {
                if (properties != null)
                {
                    if (properties.ContainsKey(QOS_DEADLINE))
                        deadline = new DateTime(long.Parse(properties[QOS_DEADLINE]));
                    if (properties.ContainsKey(QOS_BUDGET))
                        budget = double.Parse(properties[QOS_BUDGET]);
                    if (properties.ContainsKey(QOS_OPTIMIZATION))
                        strategy = (OptimizationStrategy)Enum.Parse(typeof(OptimizationStrategy), properties[QOS_OPTIMIZATION]);
                    if (properties.ContainsKey(QOS_BUDGET_CONSUMPTION))
                        spending = double.Parse(properties[QOS_BUDGET_CONSUMPTION]);
                    if (properties.ContainsKey(QOS_UNIT_COMPLETED))
                        finishedTasks = int.Parse(properties[QOS_UNIT_COMPLETED]);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get Qos Properties
        /// </summary>
        public Dictionary<string, string> GetProperties(List<string> properties)
        {
            // Only keys named in the list are added, so an empty list gives an empty dictionary; a
            // null list makes Contains throw, the catch swallows it, and the empty dictionary is
            // still returned.
            Dictionary<string, string> prop = new Dictionary<string, string>();
            try
            {
                if (properties.Contains(QOS_DEADLINE))
                    prop[QOS_DEADLINE] = deadline.Ticks.ToString();
                // Numbers are formatted with the current culture and SetProperties parses with it
                // too, so a round trip needs the same culture on both sides.
                if (properties.Contains(QOS_BUDGET))
                    prop[QOS_BUDGET] = budget.ToString();
                if (properties.Contains(QOS_OPTIMIZATION))
                    prop[QOS_OPTIMIZATION] = strategy.ToString();
                if (properties.Contains(QOS_BUDGET_CONSUMPTION))
                    prop[QOS_BUDGET_CONSUMPTION] = spending.ToString();
                if (properties.Contains(QOS_UNIT_COMPLETED))
                    prop[QOS_UNIT_COMPLETED] = finishedTasks.ToString();
            }
            catch (Exception)
            {
            }
            return prop;
        }
    }
}
