/*
 * Adds and removes features in per-robot feature lists, where FeatureLists[0] holds system-wide
 * features and higher indices hold one robot's features. SetFeature checks a whole selection
 * against license, required features and usage limits, strips conflicting features, then adds the
 * selection and returns what it stripped. UnSetFeature(Feature) either removes the feature at once
 * or returns the selected features that depend on it, which the overload taking a collection
 * removes one by one. RemoveFeature is the shared single-entry removal used by every path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SoldeVex;
namespace OptionManager
{
	public partial class RoboticsOption
	{
		/// <summary>
		/// Checks run in a fixed order: null or empty selection, license, then required features,
		/// and all three throw before any list is changed. Required features are matched by id
		/// only, so a requirement is met if the id appears anywhere in the selection, for any
		/// robot.
		/// </summary>
		[Obsolete]public ICollection<Feature> SetFeature(DependencySelection dependencySelection)
		{
			Dependency dependency = null;
			int robotNumber;
			FeatureInformation information;

			if (dependencySelection == null)
			{
				throw new ArgumentException("dependencySelection");
			}
			if (dependencySelection.Selection.Count == 0)
			{
				throw new ArgumentException("dependencySelection");
			}
			List<Feature> conflicts = new List<Feature>();
			List<string> selectedIds = new List<string>();
			foreach (Feature selected in dependencySelection.Selection)
			{
				selectedIds.Add(selected.FeatureId);
			}
			if (!HasLicense(dependencySelection))
			{
				throw new OptionManagerException("Invalid license for the given selection." + dependencySelection.ToString());
			}
			foreach (Feature selected in dependencySelection.Selection)
			{
				GetFeatureInformation(selected.FeatureId);
				dependency = GetDependency(selected.FeatureId, selected.RobotNumber);
				if (dependency != null)
				{
					foreach (string requiredId in dependency.DependencyAndFeatures)
					{
						if (selectedIds.Contains(requiredId) == false)
						{
							throw new OptionManagerException(@"Feature """ + selected.FeatureId + @""" selected depends on feature """ + requiredId + @""" for which selection is missing. " + @"""");
						}
					}
				}
			}
			// Conflicting features are removed from the selecting feature's robot before any
			// selected feature is added, and each is reported with that robot number in the
			// returned collection. If a limit check below throws, these removals stay in place.
			foreach (Feature selected in dependencySelection.Selection)
			{
				ICollection<string> conflictIds = GetConflictFeatures(selected.FeatureId, selected.RobotNumber);
				if ((conflictIds.Count > 0) == false)
					continue;
				foreach (string conflictId in conflictIds)
				{
					conflicts.Add(new Feature(conflictId, selected.RobotNumber));
					RemoveFeature(conflictId, selected.RobotNumber);
				}
			}
			foreach (Feature selected in dependencySelection.Selection)
			{
				robotNumber = selected.RobotNumber;
				information = GetFeatureInformation(selected.FeatureId);
				// System features are stored under robot 0 whatever robot the selection names, and
				// the limit checks are skipped for them.
				if (information.Classification == FeatureType.System)
				{
					robotNumber = 0;
				}
				else if (IsWithinLicenseLimit(selected.FeatureId))
				{
					if ((IsFeatureSelected(selected.FeatureId, robotNumber)) == false)
						throw new OptionManagerException(@"Only one instance of feature """ + information.Name + @""" is allowed.");
				}
				else if (IsFeatureCountAtLeast(selected.FeatureId, information.MaximumUsage.Value))
				{
					throw new OptionManagerException(@"Only one instance of feature """ + information.Name + @""" are allowed.");
				}
				if ((IsFeatureSelected(selected.FeatureId, robotNumber)) == false)
				{
					// The add goes into the list the duplicate check above used, robot 0 for
					// services.
					FeatureLists[robotNumber].Add(selected);
				}
			}
			return conflicts;
		}
		/// <summary>
		/// Robot features must name a robot from 1 up; every other classification is handled on
		/// robot 0, whatever RobotNumber the argument carries.
		/// </summary>
		[Obsolete]public IEnumerable<Feature> UnSetFeature(Feature feature)
		{
			if (feature == null || string.IsNullOrEmpty(feature.FeatureId))
				throw new ArgumentException("feature");
			FeatureInformation information = GetFeatureInformation(feature.FeatureId);
			int robotNumber = 0;
			if (information.Classification == FeatureType.Robot)
			{
				if (feature.RobotNumber == 0)
				{
					throw new ArgumentException("robotNumber");
				}
				else
				{
					robotNumber = feature.RobotNumber;
				}
			}
			List<string> featureIds = new List<string>();
			HashSet<Feature> reverseDependencies = new HashSet<Feature>();
			// A feature whose id starts with "EP" is removed at once, together with the required
			// features of its rule that are still selected. Ids that FilterFeatures returns for
			// the robot are left in place. The returned set lists the required features that were
			// removed.
			if (feature.FeatureId.StartsWith("EP"))
			{
				Dependency dependency = FindDependency(feature.FeatureId, robotNumber);
				if (dependency != null)
				{
					if (dependency.DependencyAndFeatures != null)
					{
						featureIds.AddRange(dependency.DependencyAndFeatures);
					}
				}
                if (dependency != null&& featureIds.Count>0)
				{
                    foreach (var item in FilterFeatures(robotNumber).ToList())
                    {
                        featureIds.RemoveAll(x => x == item.FeatureId);
                    }
                    foreach (var item in featureIds)
                    {
						if(ContainsFeatureId(item,robotNumber))
						{
							RemoveFeature(item, robotNumber);
							reverseDependencies.Add(new Feature(item, robotNumber));
						}
                    }

                }
				RemoveFeature(feature.FeatureId, robotNumber);
				if (feature.FeatureId.StartsWith("GEN-RCK"))
				{
					RemoveRobotFeatures(robotNumber);
					RemoveFeatureWithPrefix(robotNumber);
				}
				if (feature.FeatureId.StartsWith("Option"))
				{
					PruneFeatureList(feature, robotNumber);
				}
				return reverseDependencies.ToList();
			}
			else
			{
				featureIds.Clear();
				reverseDependencies.Clear();
				// CollectFeatureIds fills featureIds with related ids, and the code below treats
				// them as candidates that may depend on this feature.
				SelectionResolver.CollectFeatureIds(feature.FeatureId, this, featureIds, robotNumber);
				if (feature.FeatureId.StartsWith("DAQ"))
				{
					// For a DAQ feature with no other "Robot;" entry on the robot, the dependent
					// features of its parent rule are removed, and the out parameter replaces
					// reverseDependencies with a new set.
					if (HasOtherFeature(feature.FeatureId, robotNumber) == false)
					{
						Dependency parentDependency = SelectionResolver.FindDependencyForFeature(feature.FeatureId, this, robotNumber);
						if (parentDependency != null)
						{
							RemoveDependentFeatures(parentDependency, robotNumber, out reverseDependencies);
						}
					}
				}
				List<string> selectedIds = new List<string>();
				foreach (string featureId in featureIds)
				{
					if (featureId != feature.FeatureId && IsFeatureSelected(featureId, robotNumber))
					{
						selectedIds.Add(featureId);
					}
				}
				// Example: unsetting A where only B is found, B's OR list is {A, C} and C is
				// selected. B stays satisfied without A, so A is removed and the method returns,
				// with an empty set unless the DAQ step filled it.
				if (selectedIds.Count == 1)
				{
					foreach (ProductManifestReader reader in ManifestReaders)
					{
						Dependency selectedDependency = reader.RulesInfo.GetDependency(selectedIds.FirstOrDefault());
						if (selectedDependency != null)
						{
							bool alternativeSelected = false;
							foreach (string alternativeId in selectedDependency.DependencyORFeatures)
							{
								if (IsFeatureSelected(alternativeId, robotNumber))
								{
									alternativeSelected = true;
								}
							}
							if (alternativeSelected)
							{
								RemoveFeature(feature.FeatureId, robotNumber);
                                return reverseDependencies;
							}
						}
					}
				}

				// Each collected id that is selected becomes a reverse dependency. System features
				// are looked up on robot 0, and when unsetting on robot 0, a non-system id is
				// checked on robots 1 to 4.
				foreach (string dependentId in featureIds)
				{
					if (GetFeatureInformation(dependentId).Classification == FeatureType.System)
					{
						if (IsFeatureSelected(dependentId, 0))
						{
							reverseDependencies.Add(new Feature(dependentId, 0));
						}
					}
					else if (robotNumber == 0)
					{
						for (int robot = 1; robot <= 4; robot++)
						{
							if (IsFeatureSelected(dependentId, robot))
							{
								reverseDependencies.Add(new Feature(dependentId, robot));
							}
						}
					}
					else
					{
						if (IsFeatureSelected(dependentId, robotNumber))
						{
							reverseDependencies.Add(new Feature(dependentId, robotNumber));
						}
					}
				}
				bool removed = false;
                // When the only dependent found is the feature itself, compared
                // case-insensitively, it is removed here and the set is cleared.
                if (reverseDependencies.Count() == 1)
                {
                    foreach (var item in reverseDependencies)
				{
					if(item.FeatureId.ToLower(CultureInfo.InvariantCulture)==feature.FeatureId.ToLower(CultureInfo.InvariantCulture))
                        {
							RemoveFeature(feature.FeatureId, robotNumber);
							removed = true;
                            break;
						}
                    }
				}
				if(removed)
				{
					reverseDependencies.Clear();
				}
				// The first manifest reader whose rules define a dependency for the feature
				// supplies its required features.
				Dependency featureDependency = null;
				foreach (ProductManifestReader reader in ManifestReaders)
				{
					Dependency readerDependency = reader.RulesInfo.GetDependency(feature.FeatureId);
					if (readerDependency != null)
					{
						featureDependency = readerDependency;
						break;
					}
				}
				if (featureDependency == null || featureDependency.DependencyAndFeatures.Count() == 0)
				{
					return reverseDependencies.Distinct();
				}
				// An internal required feature is removed once no selected feature names it in its
				// AND or OR lists. Both this robot and robot 0 are checked and cleaned, or only
				// robot 0 when unsetting on robot 0. While any selected feature still names it, it
				// stays.
				foreach (var item in featureDependency.DependencyAndFeatures)
				{
					if (GetFeatureInformation(item).IsInternal)
					{
						List<string> items = new List<string>();
						foreach (ProductManifestReader reader in ManifestReaders)
						{
							foreach (Dependency dependency in reader.RulesInfo.dependenciesDB)
							{
								if (!dependency.DependencyAndFeatures.Contains(item) && !dependency.DependencyORFeatures.Contains(item))
								{
									continue;
								}
								if (robotNumber != 0)
								{
									if (IsFeatureSelected(dependency.FeatureId, robotNumber))
									{
										items.Add(dependency.FeatureId);
									}
									if (IsFeatureSelected(dependency.FeatureId, 0))
									{
										items.Add(dependency.FeatureId);
									}
								}
								else
								{
									if (IsFeatureSelected(dependency.FeatureId, 0))
									{
										items.Add(dependency.FeatureId);
									}
								}
							}
						}

						if (items.Count() == 0)
						{
							if (robotNumber != 0)
							{
								if (IsFeatureSelected(item, robotNumber))
								{
									RemoveFeature(item, robotNumber);
								}
								if (IsFeatureSelected(item, 0))
								{
									RemoveFeature(item, 0);
								}
							}
							else
							{
								if (IsFeatureSelected(item, 0))
								{
									RemoveFeature(item, 0);
								}
							}
						}
					}
				}
				return reverseDependencies.Distinct();
			}
		}
		/// <summary>
		/// Drops the highest-sorting "Robot;" entry from the robot's list only when the number of
		/// such entries equals CountDependencyValue for the feature and that value is not 3.
		/// Example: entries "Robot;A" and "Robot;B" with a count of 2 sort in that order, and
		/// "Robot;B" is removed. With a count of 3, or with 3 entries against a count of 2, nothing
		/// changes.
		/// </summary>
		private void PruneFeatureList(Feature feature, int robotNumber)
		{
			string prefix = "Robot;";
			List<string> items = new List<string>();
			foreach (Feature current in FeatureLists[robotNumber])
			{
				if (current.FeatureId.StartsWith(prefix))
				{
					items.Add(current.FeatureId);
				}
			}
			int count = CountDependencyValue(feature.FeatureId, robotNumber);
			if (items.Count != count)
				return;
			if (count == 3)
				return;
			items.Sort();
			FeatureLists[robotNumber].Remove(new Feature(items[items.Count - 1], robotNumber));
		}
		/// <summary>
		/// Returns true when the robot's list holds a "Robot;"-prefixed id other than featureId,
		/// using an exact, case-sensitive comparison. A null list counts as having none.
		/// </summary>
		private bool HasOtherFeature(string featureId, int robotNumber)
		{
			if ((FeatureLists[robotNumber] == null))
			{
				return false;
			}
			foreach (Feature current in FeatureLists[robotNumber])
			{
				if (current.FeatureId.StartsWith("Robot;"))
				{
					if (current.FeatureId != featureId)
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Removes each given feature using the same robot rule as the single-feature overload. A
		/// Robot feature with robot 0 throws, and removals already done for earlier items stay.
		/// </summary>
		[Obsolete]public void UnSetFeature(IEnumerable<Feature> reverseDependencies)
		{
			foreach (Feature dependency in reverseDependencies)
			{

				FeatureInformation information = GetFeatureInformation(dependency.FeatureId);
				int robotNumber = 0;
				if (information.Classification == FeatureType.Robot)
				{
					if (dependency.RobotNumber == 0)
					{
						throw new ArgumentException("robotNumber");
					}
					else
					{
						robotNumber = dependency.RobotNumber;
					}
				}
				RemoveFeature(dependency.FeatureId, robotNumber);
			}
		}
		/// <summary>
		/// Removes at most one entry, the first whose id matches ignoring case under the invariant
		/// culture. The break stops the loop right after the list changes, so the enumerator never
		/// advances over a modified collection.
		/// </summary>
		private void RemoveFeature(string featureId, int robotNumber)
		{
			foreach (Feature current in FeatureLists[robotNumber])
			{
				if (current.FeatureId.ToLower(CultureInfo.InvariantCulture) == featureId.ToLower(CultureInfo.InvariantCulture))
				{
					if (FeatureLists[robotNumber].Contains(current))
					{
						FeatureLists[robotNumber].Remove(current);
					}
					break;
				}
			}
		}
		/// <summary>
		/// Removes only the first entry whose id starts with "GEN-RCK"; the break serves the same
		/// purpose as in RemoveFeature.
		/// </summary>
		private void RemoveFeatureWithPrefix(int robotNumber)
		{
			string prefix = "GEN-RCK";
			foreach (Feature current in FeatureLists[robotNumber])
			{
				if (current.FeatureId.StartsWith(prefix))
				{
					FeatureLists[robotNumber].Remove(current);
					break;
				}
			}
		}
	}
}
