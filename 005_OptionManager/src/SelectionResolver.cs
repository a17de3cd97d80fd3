using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OptionManager {
	#region SupportmaterialMethods

	static class SelectionResolver {
        internal static SelectionItems BuildSelections(RoboticsOption ro, Dependency dependency, int robotNumber)
        {
            //Create a SelectionItem for return value
            SelectionItems ret = new SelectionItems();

            //Set default situation
            ret.Status = SelectionStatus.SelectionOk;

			#region ANDLogic

			//When the selected feature relates to a dependencyand feature, 
            //every combination of the features in the DependencyAndFeatures list is collected.
			if (dependency.DependencyAndFeatures.Count > 0) {

                List<Queue<string>> res = GetFeatureCombinations(ro, dependency, robotNumber);

				foreach (var queue in res) {

                    Stack<Feature> Stack = new Stack<Feature>();

                    foreach (string featureid in queue) {
                        Stack.Push(ResolveFeature(ro, featureid, robotNumber));
                    }

                    DependencySelection ds = new DependencySelection(Stack);
					// Combinations the licence does not allow are dropped here and never reach the
					// expansion below.
					if (ro.HasLicense(ds))
						ret.DependencySelections.Add(ds);	
				}
			}
			#endregion

			// The AND selections are copied out and the list is cleared. Each one is then expanded
			// again through GetFeatures, so only the expanded results stay in ret.
			List<DependencySelection> list = new List<DependencySelection>();
			foreach (DependencySelection current in ret.DependencySelections) {
				list.Add(current);
			}
            ret.DependencySelections.Clear();

			if (list.Count > 0) {
				foreach (var dp in list) {
					// The first feature enumerated from the selection becomes the feature whose
					// dependency is expanded. The rest are carried as a prefix in featuresStack.
					string firstString = "";
					Stack<string> featuresStack = new Stack<string>();
					foreach (var feature in dp.Selection) {
						if (string.IsNullOrEmpty(firstString)) {
							firstString = feature.FeatureId;
						}
						else {
							featuresStack.Push(feature.FeatureId);
						}
					}
					GetFeatures(firstString, ro, featuresStack, robotNumber,ref ret);
				}
			}

			#region ORLogic

			//When the selected feature relates to a dependencyor feature, 
			//each feature in the DependencyORFeatures list is resolved together with the selected feature.
			if (dependency.DependencyORFeatures.Count > 0) {
				foreach (string featureid in dependency.DependencyORFeatures) {
					Stack<string> featuresStack = new Stack<string>();
					// For OR rules, the dependency's owner feature is paired with each OR
					// alternative, and each alternative is then resolved on its own.
					featuresStack.Push(dependency.FeatureId);
					GetFeatures(featureid, ro, featuresStack, robotNumber, ref ret);
				}
			}

			#endregion

			return ret;
		}
        /// <summary>
        /// This function is used to determine the result of feature selection.
        /// If the given feature has no dependency, the features of the stack and the given feature form one selection.
        /// Otherwise every combination of its and features is added, and each of its or features is resolved further.
        /// </summary>
        /// <param name="firstString"></param>
        /// <param name="ro"></param>
        /// <param name="featuresStack"></param>
        /// <param name="robotNumber"></param>
        /// <param name="ret"></param>
		private static void GetFeatures(string firstString, RoboticsOption ro, Stack<string> featuresStack, int robotNumber, ref SelectionItems ret) {
			//From the option manager, select the dependency which relates to feature id named firstString.
			//If the dependency is null, which means firstString does not has any restriction.
            Dependency dependency = ro.GetDependency(firstString, robotNumber);

			#region condition1

			// A feature with no rules completes the selection: the prefix plus this feature, kept
			// only if licensed.
			if (dependency == null) {
				Stack<Feature> stack = new Stack<Feature>();
				foreach (string featureid in featuresStack) {
					stack.Push(ResolveFeature(ro, featureid, robotNumber));
				}
				stack.Push(ResolveFeature(ro, firstString, robotNumber));
				DependencySelection dependencystack = new DependencySelection(stack);
                if (ro.HasLicense(dependencystack))
					ret.DependencySelections.Add(dependencystack);
                return;
			}
			#endregion

            #region condition2

            //This situation means firstString relates to multiple features.
            if (dependency.DependencyAndFeatures.Count > 0) {
                List<Queue<string>> res = GetFeatureCombinations(ro, dependency, robotNumber);
                foreach (var queue1 in res) {
                    Stack<Feature> stack = new Stack<Feature>();
                    foreach (string featureid in featuresStack) {
                        stack.Push(ResolveFeature(ro, featureid, robotNumber));
                    }
                    foreach (string featureID1 in queue1) {
                        stack.Push(ResolveFeature(ro, featureID1, robotNumber));
                    }
                    DependencySelection dependencyStack = new DependencySelection(stack);
					if (ro.HasLicense(dependencyStack))
						ret.DependencySelections.Add(dependencyStack);
				}
			}
			#endregion

			#region condition3

			//The situation where conflicted features are in the list of DependencyORFeatures
			if (dependency.DependencyORFeatures.Count > 0) {
				List<Feature> featureList = new List<Feature>();
				foreach (string orid in dependency.DependencyORFeatures) {
					featureList.Add(ResolveFeature(ro, orid, robotNumber));
				}

                //If the selected feature relates to serveral feature in the DependencyORFeatures list,
                //The codes are going to find out all possibilities. 
                for (int i = 0; i < featureList.Count; i = i + 1) {
                    Stack<Feature> stack1 = new Stack<Feature>();
                    foreach (string featureid in featuresStack) {
                        stack1.Push(ResolveFeature(ro, featureid, robotNumber));
                    }
                    // The owner is pushed before the OR choice so that the OR choice is on top.
                    // ResolveNestedSelection peeks at the top to find the next dependency.
                    stack1.Push(ResolveFeature(ro, dependency.FeatureId, robotNumber));
                    stack1.Push(featureList[i]);
                    ResolveNestedSelection(ref ret, ro, stack1, robotNumber);
				}
			}
			#endregion
		}

		private static void ResolveNestedSelection(ref SelectionItems ret, RoboticsOption ro, Stack<Feature> featureStack, int robotNumber) {
			// The top of the stack is the most recently chosen feature. Its own rules decide how
			// the selection grows.
			Dependency dependency = ro.GetDependency(featureStack.Peek().FeatureId, robotNumber);

			if (dependency == null) {
				DependencySelection selection = new DependencySelection(featureStack);
				if (ro.HasLicense(selection))
					ret.DependencySelections.Add(selection);
				return;
			}

			if (dependency.DependencyAndFeatures.Count > 0) {
				foreach (var queue in GetFeatureCombinations(ro, dependency, robotNumber)) {
					// A copy of featureStack, so each combination starts from the same stack.
					Stack<Feature> featurestacktmp = new Stack<Feature>(featureStack.Reverse());
					// This removes the feature that was peeked above. Each AND combination starts
					// with dependency.FeatureId, which is that same feature, so it goes back on
					// top as part of the combination.
					featurestacktmp.Pop();
					foreach (string featureId in queue) {
						featurestacktmp.Push(ResolveFeature(ro, featureId, robotNumber));
					}
					DependencySelection ds = new DependencySelection(featurestacktmp);
					if (ro.HasLicense(ds))
						ret.DependencySelections.Add(ds);
				}
			}

			if (dependency.DependencyORFeatures.Count > 0) {
				foreach (string orfeature in dependency.DependencyORFeatures) {

					//get the dependency relevant to the specific or feature.
					Dependency ncDependency = ro.GetDependency(orfeature, robotNumber);

					#region Conflictsolved

					if (ncDependency == null) {
						// A copy of featureStack, so each OR feature of this loop is a selection
						// of its own.
						Stack<Feature> featurestacktmp = new Stack<Feature>(featureStack.Reverse());
						featurestacktmp.Push(ResolveFeature(ro, orfeature, robotNumber));
						DependencySelection ds = new DependencySelection(featurestacktmp);
						if (ro.HasLicense(ds))
							ret.DependencySelections.Add(ds);
					}
					#endregion

					#region ConflictedSituation
					else {
						if (ncDependency.DependencyAndFeatures.Count > 0) {
							List<Queue<string>> res1 = GetFeatureCombinations(ro, ncDependency, robotNumber);
							foreach (var queue1 in res1) {
								// A copy of featureStack, so features pushed for one combination
								// do not stay there for the next one or for later OR features.
								Stack<Feature> featurestacktmp = new Stack<Feature>(featureStack.Reverse());
								foreach (string featureId in queue1) {
									featurestacktmp.Push(ResolveFeature(ro, featureId, robotNumber));
								}
								DependencySelection ds = new DependencySelection(featurestacktmp);
								if (ro.HasLicense(ds))
									ret.DependencySelections.Add(ds);
							}
						}

						if (ncDependency.DependencyORFeatures.Count > 0) {
							List<Feature> orFearurList = new List<Feature>();
							foreach (string namelist in ncDependency.DependencyORFeatures) {
								orFearurList.Add(ResolveFeature(ro, namelist, robotNumber));
							}
							for (int i = 0; i < orFearurList.Count; i = i + 1) {
								// A copy of featureStack with this OR feature and one of its own
								// alternatives, so each selection holds one choice per OR rule.
								Stack<Feature> featurestacktmp = new Stack<Feature>(featureStack.Reverse());
								featurestacktmp.Push(ResolveFeature(ro, orfeature, robotNumber));
								featurestacktmp.Push(orFearurList[i]);
								DependencySelection ds = new DependencySelection(featurestacktmp);
								if (ro.HasLicense(ds))
									ret.DependencySelections.Add(ds);
							}
						}
					}
					#endregion
				}
			}
		}

        /// <summary>
        /// Creates the feature for the given id with the robot number it belongs to.
        /// </summary>
        /// <param name="ro"></param>
        /// <param name="id"></param>
        /// <param name="robotNumber"></param>
        /// <returns></returns>
        internal static Feature ResolveFeature(RoboticsOption ro, string id, int robotNumber) {

            FeatureType fuc = ro.GetFeatureInformation(id).Classification;

            // System features always get robot number 0, whatever robotNumber is passed.
            if (fuc == FeatureType.System) {
                return new Feature(id, 0);
            }

            // A non-zero robotNumber takes precedence over any robot number already selected for
            // this id.
            if (robotNumber != 0) {
                return new Feature(id, robotNumber);
            }

            // The id is matched case-insensitively using the invariant culture. The first match's
            // robot number is reused, and if there is no match the robot number falls back to 1.
            Feature feature = ro.SelectedFeatures.FirstOrDefault(f => f.FeatureId.ToLower(CultureInfo.InvariantCulture) == id.ToLower(CultureInfo.InvariantCulture));
            if (feature != null) {
                return new Feature(id, feature.RobotNumber);
            }

            return new Feature(id, 1);
        }

        /// <summary>
        /// This builds candidate queues from the AND closure of the dependency, following nested
        /// AND rules down to three levels below it. OR rules are expanded from the innermost level
        /// outward, and each OR rule met multiplies the queues built so far. Example: A
        /// ANDs B, and B ORs {C, D}. andClosure becomes [A,B], lists becomes [A,B,C] and [A,B,D],
        /// and the result is [A,B,C], [A,B,D], [A,B]. The plain andClosure is always added, and it
        /// is never empty because it starts with dependency.FeatureId.
        /// </summary>
        private static List<Queue<string>> GetFeatureCombinations(RoboticsOption ro, Dependency dependency, int robotNumber) {

			List<Queue<string>> res = new List<Queue<string>>();
			IEnumerable<Queue<string>> lists = new List<Queue<string>>();

			bool useorfeature = false;
			bool useLists = false;

			Queue<string> andClosure = new Queue<string>();
			// andClosure is filled while the OR rules are met. lists is expanded lazily, only when
			// it is read after the loop, so every queue starts from the whole AND closure.
			andClosure.Enqueue(dependency.FeatureId);

			#region Andfeatire
            //Situation that selected feature and features in the DependencyAndFeature list conflict each other.
			foreach (var andfeature in dependency.DependencyAndFeatures) {
				andClosure.Enqueue(andfeature);
				Dependency dependency1 = ro.GetDependency(andfeature, robotNumber);

				if (dependency1 == null)
					continue;

				//there are nested dependers.
				foreach (var andfeature0 in dependency1.DependencyAndFeatures) {
					andClosure.Enqueue(andfeature0);
					Dependency dependency2 = ro.GetDependency(andfeature0, robotNumber);

					if (dependency2 == null)
						continue;

					foreach (var andfeature1 in dependency2.DependencyAndFeatures) {
						andClosure.Enqueue(andfeature1);
						Dependency dependency3 = ro.GetDependency(andfeature1, robotNumber);

						if (dependency3 == null)
							continue;

						foreach (var andfeature2 in dependency3.DependencyAndFeatures) {
							andClosure.Enqueue(andfeature2);
						}
						if (dependency3.DependencyORFeatures.Count > 0) {
							lists = (useLists ? lists : new[] { andClosure }).SelectMany(qq => BranchOnOrFeatures(ro, dependency3, qq));
							useLists = true;
						}
					}

					if (dependency2.DependencyORFeatures.Count > 0) {
						lists = (useLists ? lists : new[] { andClosure }).SelectMany(qq => BranchOnOrFeatures(ro, dependency2, qq));
						useLists = true;
					}
				}

				if (dependency1.DependencyORFeatures.Count > 0) {
					lists = (useLists ? lists : new[] { andClosure }).SelectMany(qq => BranchOnOrFeatures(ro, dependency1, qq));
					useLists = true;
				}
			}
			#endregion

			#region Orfeature
			if (dependency.DependencyORFeatures.Count > 0) {
				useorfeature = true;
				if (useLists) {
					foreach (var qq in lists) {
						res.AddRange(BranchOnOrFeatures(ro, dependency, qq));
					}
				}
				else {
					res = BranchOnOrFeatures(ro, dependency, andClosure);
				}
			}
			#endregion

			#region resCondition
			if (useorfeature) {
				if (andClosure.Count() != 0) {
					res.Add(andClosure);
				}
				return res;
			}
			if (useLists) {
				if (andClosure.Count() != 0) {
					res.Add(andClosure);
				}
				res.AddRange(lists);
				return res;
			}
			res.Add(andClosure);
			return res;
			#endregion
		}

        /// <summary>
        /// This branches the queue once per OR feature, using a fresh clone each time so branches
        /// do not share state. A branch is skipped when the OR feature conflicts with something
        /// already in the queue, unless the feature itself is already there. Example: first =
        /// [A,B], OR {C,D}, and D conflicts with B. The result is only [A,B,C], and only if the
        /// licence allows it.
        /// </summary>
        private static List<Queue<string>> BranchOnOrFeatures(RoboticsOption ro, Dependency dependency, Queue<string> first) {
			List<Queue<string>> lists = new List<Queue<string>>();

            foreach (var featureid in dependency.DependencyORFeatures) {
				Queue<string> queue1 = Utility.Clone(first);
				bool flag = false;
				foreach (string conflict in ro.GetAllConflictFeatures(featureid)) {
					if (queue1.Contains(conflict)) {
						flag = true;
						break;
					}
				}

				if (flag && !queue1.Contains(featureid))
					continue;

				queue1.Enqueue(featureid);
				// The licence check is made on the whole queue, so a branch can be dropped even
				// when each feature is allowed on its own.
				if (ro.HasLicense(queue1))
					lists.Add(queue1);
			}
			return lists;
		}

		/// <summary>
		/// This collects id and, recursively, the features already set that depend on it. Ids are
		/// appended without a duplicate check, so one id can appear more than once.
		/// </summary>
		internal static void CollectFeatureIds(string id, RoboticsOption ro, List<string> listIDs, int robotNumber) {

            listIDs.Add(id);

            List<string> dependents = GetSelectedDependents(id, ro, robotNumber);
            if (dependents.Count == 0)
                return;

            // The depth limits recursion to five levels of dependents below id. This also ends the
            // walk when dependency rules form a cycle.
            AddRelatedFeatureIds(dependents, ro, listIDs, robotNumber, 4);
		}

		private static void AddRelatedFeatureIds(List<string> ids, RoboticsOption ro, List<string> listIDs, int robotNumber, int depth) {
			foreach (string strid in ids) {
				listIDs.Add(strid);
				List<string> tmp = GetSelectedDependents(strid, ro, robotNumber);
				if (tmp.Count == 0)
					continue;

				// At depth 1 the dependents found are added without being searched further.
				if (depth == 1)
					listIDs.AddRange(tmp);
				else
					AddRelatedFeatureIds(tmp, ro, listIDs, robotNumber, depth - 1);
			}
		}

		/// <summary>
		/// This returns the features that are already set and list id in their AND or OR rules.
		/// System features are checked at robot 0, and the others at robotNumber. The Contains
		/// checks keep each id once across all manifests.
		/// </summary>
		private static List<string> GetSelectedDependents(string id, RoboticsOption ro, int robotNumber) {
			List<string> listIDs = new List<string>();
			foreach (var manifestReaders in ro.ManifestReaders) {
				foreach (var dependencys in manifestReaders.RulesInfo.dependenciesDB) {

					var featureInformation = ro.GetFeatureInformation(dependencys.FeatureId);

					#region condition1

					if (dependencys.DependencyAndFeatures.Contains(id) && !listIDs.Contains(dependencys.FeatureId)) {

						#region type

						if (featureInformation.Classification == FeatureType.System) {
							if (ro.IsFeatureAlreadySet(dependencys.FeatureId, 0)) {
								listIDs.Add(dependencys.FeatureId);
							}

						}
						else {
							if (ro.IsFeatureAlreadySet(dependencys.FeatureId, robotNumber)) {

								listIDs.Add(dependencys.FeatureId);
							}
						}

						#endregion
					}
					#endregion

					#region condition2

					if ((dependencys.DependencyORFeatures.Contains(id)) && (!listIDs.Contains(dependencys.FeatureId))) {
						if (featureInformation.Classification == FeatureType.System) {
							if (ro.IsFeatureAlreadySet(dependencys.FeatureId, 0)) {
								listIDs.Add(dependencys.FeatureId);
							}

						}
						else {
							if (ro.IsFeatureAlreadySet(dependencys.FeatureId, robotNumber)) {

								listIDs.Add(dependencys.FeatureId);
							}
						}
					}
					#endregion

				}
			}
			return listIDs;
		}

		/// <summary>
		/// The first rule found across the manifests is returned, whether id owns it or appears in
		/// its AND or OR list. Ids are compared ordinally and case-sensitively, and null means no
		/// rule mentions id.
		/// </summary>
		internal static Dependency FindDependencyForFeature(string id, RoboticsOption ro, int robotNumber) {

			foreach (var manifestReaders in ro.ManifestReaders) {
				foreach (var dependencys in manifestReaders.RulesInfo.dependenciesDB) {


					var featureInformation = ro.GetFeatureInformation(dependencys.FeatureId);

					if (dependencys.FeatureId == id) {
						return dependencys;
					}

					#region dependencyandfeatures
					if (dependencys.DependencyAndFeatures.Count > 0) {
						foreach (var ii in dependencys.DependencyAndFeatures) {
							if (ii == id) {
								return dependencys;
							}
						}
					}
					#endregion

					#region dependencyorfeature

					if (dependencys.DependencyORFeatures.Count > 0) {
						foreach (var ii in dependencys.DependencyORFeatures) {
							if (ii == id) {
								return dependencys;
							}
						}
					}

					#endregion
				}
			}

			return null;
		}
	}
	#endregion
}
