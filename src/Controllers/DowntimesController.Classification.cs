/*
 * Serves a POST that returns one page of downtime classification rows for a paged grid. After
 * checking the request and the operator, it builds one expression tree over Db.Downtime, step by
 * step, each step wrapped in a Queryable.Where call: a free-text search over the searchable
 * columns, the caller's filters plus a role filter, and a lower bound on START_DATE. That tree
 * becomes a query with navigation includes and engineer scoping. The query is then sorted, counted
 * and paged, and each row is projected to an anonymous shape. Any exception is appended to a text
 * log and answered with status 512.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using SignalBroker.Models;
using SignalBroker.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using static SignalBroker.Models.Entity;

namespace SignalBroker.Controllers
{
	public partial class DowntimesController : ControllerBase
	{
		[HttpPost("[action]")]
		public async Task<ActionResult> BrowseClassification(ClassificationPagingViewModel param)
		{
			// A null body stops here with a 400, before any database or user lookup.
			if (param == null)
			{
				return BadRequest(new
				{
					result = false,
					message = "Classification report cannot be loaded, wrong parameter."
				});
			}

			try
			{
				using var Db = new Db();
				USER user = await User.USER(_USER);
				// The operator must resolve and carry a CXTID; the engineer scoping further down
				// compares against that CXTID.
				if (user == null || user.CXTID == null)
				{
					return StatusCode(401, new
					{
						result = false,
						message = "Classification report cannot be loaded, the operator is not found."
					});
				}

				// Filters whose value is blank or only whitespace are dropped, so an empty grid
				// filter does not narrow the result.
				param.filters = param.filters.Where(t => t.value.Trim() != "").ToList();
				// Role scoping: the "user" role gets its own rows through an "and" filter, combined with
				// whatever the caller sent; the engineer is kept to its contexts after the includes below.
				// Other roles get no extra filter.
				if (user.role == "user")
				{
					param.filters.Add(new Parameter
					{
						property = "USER_ID",
						value = user.user_id.Trim(),
						conjunction = "and"
					});
				}

				// Every later predicate wraps this expression in another Where call, so the steps
				// combine as AND.
				Expression xpr = Db.Downtime.AsQueryable().Expression;
				// This single parameter "t" is shared by every built lambda; a predicate must use
				// this same instance, not a new one with the same name.
				ParameterExpression xEntity = Expression.Parameter(typeof(Downtime), "t");
				LambdaExpression lambda;

				if (!string.IsNullOrEmpty(param.search))
				{
					// The OR chain is seeded with false, so false OR x reduces to x; if no column
					// is searchable, Where(false) returns no rows.
					Expression orXpr = Expression.Constant(false);
					for (int i = 0; i < param.columns.Length; i++)
					{
						var searchColumn = param.columns[i];
						if (searchColumn.searchable)
						{
							// A dotted column path is walked member by member, so "DTC.NAME"
							// becomes t.DTC.NAME.
							var colProp = searchColumn.data.Split('.');
							Expression orPredXpr = xEntity;
							for (int j = 0; j < colProp.Length; j++)
							{
								orPredXpr = Expression.PropertyOrField(orPredXpr, colProp[j]);
							}
							if (orPredXpr != xEntity)
							{
								// Only a plain DateTime matches this type name; the search must
								// parse as dd/MM/yyyy and is compared with the member's Date part.
								// A DateTime? member has a different type name and falls to the
								// ToString comparison.
								if (orPredXpr.Type.FullName == typeof(DateTime).FullName)
								{
									if (DateTime.TryParseExact(param.search, "dd/MM/yyyy", null, System.Globalization.DateTimeStyles.None, out var sd)) orXpr = Expression.Or(orXpr, Expression.Equal(Expression.PropertyOrField(orPredXpr, "Date"), Expression.Constant(sd)));
								}
								else
								{
									// The match is exact equality, not a substring test;
									// non-string members are compared through their ToString
									// result.
									orXpr = Expression.Or(
										orXpr,
										Expression.Equal(
											orPredXpr.Type == typeof(string) ? orPredXpr : Expression.Call(orPredXpr, typeof(object).GetMethod("ToString", Type.EmptyTypes)),
											Expression.Constant(param.search)));
								}
							}
							else
							{
								orXpr = Expression.Or(
										orXpr,
										Expression.Equal(
											Expression.Call(
												Expression.PropertyOrField(xEntity, searchColumn.data),
												typeof(object).GetMethod("ToString", new Type[] { })),
											Expression.Constant(param.search)));
							}
						}
					}
					lambda = Expression.Lambda(orXpr, xEntity);
					xpr = Expression.Call(
							typeof(Queryable),
							"Where",
							new[] { typeof(Downtime) },
							xpr,
							lambda);
				}

				if (param.filters.Count > 0)
				{
					// The "or" chain starts empty and the "and" chain from true; a row must match one
					// "or" filter, if any was sent, and every "and" filter.
					Expression firstWhereXpr = null;
					Expression secondWhereXpr = Expression.Constant(true);
					for (int i = 0; i < param.filters.Count; i++)
					{
						Expression anyWhereXpr;
						var filterItem = param.filters[i];
						if (filterItem.property != null)
						{
							// A dotted property walks reference navigations down to the member that
							// is compared with the value.
							var prop = filterItem.property.Split(".");
							// Aggregate folds PropertyOrField over the segments, so "DTC.CXT.NAME"
							// becomes t.DTC.CXT.NAME. The member must have the value's type,
							// string here, or Expression.Equal throws and the request ends in the
							// 512 response.
							if (prop.Length > 1)
							{
								anyWhereXpr = Expression.Equal(prop.Aggregate((Expression)xEntity, Expression.PropertyOrField), Expression.Constant(filterItem.value));
							}
							else
							{
								anyWhereXpr = Expression.Equal(
												Expression.PropertyOrField(xEntity, filterItem.property),
												Expression.Constant(filterItem.value));
							}
						}
						else
						{
							anyWhereXpr = Expression.Call(
											typeof(string).GetMethod("Contains", new[] { typeof(string) }),
											Expression.Constant(filterItem.value));
						}

						// Only the exact conjunction "or" joins the first chain; any other value,
						// null included, joins the AND chain.
						if (filterItem.conjunction == "or")
						{
							firstWhereXpr = firstWhereXpr == null
								? anyWhereXpr
								: Expression.OrElse(firstWhereXpr, anyWhereXpr);
						}
						else
						{
							secondWhereXpr = secondWhereXpr == null
								? anyWhereXpr
								: Expression.AndAlso(secondWhereXpr, anyWhereXpr);
						}
					}
					// For example, filters A(or), B(or) and C(and) give (A || B) && (true && C);
					// with no "or" filter only the AND chain remains.
					firstWhereXpr = firstWhereXpr == null ? secondWhereXpr : Expression.AndAlso(firstWhereXpr, secondWhereXpr);

					lambda = Expression.Lambda(firstWhereXpr, xEntity);
					xpr = Expression.Call(
							typeof(Queryable),
							"Where",
							new[] { typeof(Downtime) },
							xpr,
							lambda);
				}

				// Only START_DATE is bounded here; end_date plays no part in filtering and only
				// affects the default ordering below.
				var dateProp = new string[] { "START_DATE" };
				Type tType = typeof(Downtime);

				for (int i = 0; i < dateProp.Length; i++)
				{
					// The fold runs over the whole dateProp array, not over dateProp[i]; with its
					// single entry it yields t.START_DATE.
					Expression prop = dateProp.Aggregate((Expression)xEntity, Expression.PropertyOrField);

					if (param.start_date != null)
					{
						DateTime start_date;
						var _start_date = param.start_date.Split("-");
						// start_date is read as two dash-separated parts, year then month, and
						// becomes the first day of that month; any other part count skips the
						// bound, and a non-numeric part throws into the 512 response.
						if (_start_date.Length == 2)
						{
							start_date = new DateTime(int.Parse(_start_date[0]), int.Parse(_start_date[1]), 1).Date;

							// The constant is typed DateTime? so that it matches the nullable
							// START_DATE member in the comparison.
							xpr = Expression.Call(typeof(Queryable), "Where", new[] { tType }, xpr, Expression.Lambda(Expression.GreaterThanOrEqual(prop, Expression.Constant((DateTime?)start_date, typeof(DateTime?))), xEntity));
						}
					}
				}

				// CreateQuery turns the built tree into a query; the includes are then applied on
				// top of the accumulated Where calls.
				var query = Db.Downtime.AsQueryable().Provider.CreateQuery<Downtime>(xpr)
					.Include(a => a.PARETO)
					.Include(a => a.REASON_1)
					.Include(a => a.REASON_2)
					.Include(a => a.REASON_3)
					.Include(a => a.REASON_4)
					.Include(a => a.REASON_5)
					.Include(a => a.REASON_6)
					.Include(a => a.USER)
					.Include(a => a.PROBLEM_AREA)
					.Include(a => a.DTC.CXT.LOC.LOCATION_MONTHS)
					.Include(a => a.DTC.CXT.LOC.USER_LOCs)
					.ThenInclude(a => a.USER)
					.Include(a => a.PROCKEY)
					.AsQueryable();
				// An engineer keeps only rows whose location has a linked user with the same CXTID
				// as the operator.
				if (user.role == "engineer") query = query.Where(t => t.DTC.CXT.LOC.USER_LOCs.Any(l => l.USER.CXTID == user.CXTID));

				// Integer division aligns start to a page boundary: start 25 with length 10 gives
				// page 2, so Skip is 20, not 25. A length of 0 throws here.
				int page = param.start / param.length;

				int recordsTotalCount;
				IOrderedQueryable<Downtime> records = null;
				// The first usable order entry starts the sort and later ones refine it. Entries
				// whose column index is out of range are ignored. Sorting is by substring of the
				// column path: START_DATE sorts by its date, anything containing PARETO sorts by
				// PARETO_ID, and anything else sorts by ID_DTIME.
				if (param.order.Length > 0)
				{
					for (int i = 0; i < param.order.Length; i++)
					{
						Order order = param.order[i];
						if (order.column < param.columns.Length)
						{
							Column column = param.columns[order.column];
							if (records == null)
							{
								if (order.dir == "asc")
								{
									if (column.data.Contains("START_DATE"))
									{
										records = query.OrderBy(t => t.START_DATE.Value.Date);
									}
									else if (column.data.Contains("PARETO"))
									{
										records = query.OrderBy(t => t.PARETO_ID);
									}
									else
									{
										records = query.OrderBy(t => t.ID_DTIME);
									}
								}
								else
								{
									if (column.data.Contains("START_DATE"))
									{
										records = query.OrderByDescending(t => t.START_DATE.Value.Date);
									}
									else if (column.data.Contains("PARETO"))
									{
										records = query.OrderByDescending(t => t.PARETO_ID);
									}
									else
									{
										records = query.OrderByDescending(t => t.ID_DTIME);
									}
								}
							}
							else
							{
								if (order.dir == "asc")
								{
									if (column.data.Contains("START_DATE"))
									{
										records = records.ThenBy(t => t.START_DATE.Value.Date);
									}
									else if (column.data.Contains("PARETO"))
									{
										records = records.ThenBy(t => t.PARETO_ID);
									}
									else
									{
										records = records.ThenBy(t => t.ID_DTIME);
									}
								}
								else
								{
									if (column.data.Contains("START_DATE"))
									{
										records = records.ThenByDescending(t => t.START_DATE.Value.Date);
									}
									else if (column.data.Contains("PARETO"))
									{
										records = records.ThenByDescending(t => t.PARETO_ID);
									}
									else
									{
										records = records.ThenByDescending(t => t.ID_DTIME);
									}
								}
							}
						}
					}
				}
				else
				{
					// With no order requested, rows come newest first unless both start_date and
					// end_date were sent, in which case they come oldest first.
					if (param.start_date == null || param.end_date == null)
					{
						records = query.OrderByDescending(t => t.START_DATE.Value.Date);
					}
					else
					{
						records = query.OrderBy(t => t.START_DATE.Value.Date);
					}
				}
				// records stays null only when every order entry pointed past the columns; the
				// query is then used unsorted.
				IQueryable<Downtime> sorted = records ?? query;
				// The count covers every filtered row before paging, so the grid can size its
				// pager.
				recordsTotalCount = sorted.Count();
				// end_date, duration, flag and title are always null in this report, and
				// subcontext_id repeats the CONTEXT_ID value.
				var rows = sorted.
					Skip(page * param.length)
					.Take(param.length)
					.Select(t => new
					{
						id_classification = t.ID_DTIME,
						cxtid = t.DTC.CXT.CONTEXT_ID,
						context = t.DTC.CXT.NAME,
						subcontext_id = t.DTC.CXT.CONTEXT_ID,
						pareto = t.PARETO,
						reason_1 = t.REASON_1,
						reason_2 = t.REASON_2,
						reason_3 = t.REASON_3,
						reason_4 = t.REASON_4,
						reason_5 = t.REASON_5,
						reason_6 = t.REASON_6,
						user = t.USER,
						area110 = t.DTC.CXT.LOC.NAME,
						problemarea = t.PROBLEM_AREA,
						distribution_activities = t.DTC.NAME,
						start_date = t.START_DATE.Value.ToEpochTime(t.START_DATE),
						end_date = (long?)null,
						duration = (long?)null,
						flag = (string)null,
						title = (string)null,
						problem = t.PROB_COMMENT,
						solution = t.SOLUT_COMMENT,
						prockey = t.PROCKEY == null
							? null
							: new
							{
								procid = t.PROCKEY.ID_PRO,
								prodesc = t.PROCKEY.PROBLEM_ROOT_CAUSE
							}
					}).ToArray();

				// draw is echoed back so the caller can match this response to its request.
				return StatusCode(200, new
				{
					result = true,
					records = rows,
					draw = param.draw,
					recordsTotalCount = recordsTotalCount
				});
			}
			catch (Exception ex)
			{
				// The log path is relative to the working directory; if the Downtimes folder is
				// missing, this call throws out of the catch and the 512 response below is not
				// sent.
				System.IO.File.AppendAllText("Downtimes/BrowseClassification.txt", DateTime.Now.ToString("dd/MM/yyyy H:mm") + "\n\t" + (ex.InnerException != null ? ex.InnerException.Message.Replace("\n", " ").Replace("\r", " ") : "INNER MESSAGE NOT FOUND") + "\n\n" + (ex.Message != null ? "\n\t" + ex.Message.Replace("\n", " ").Replace("\r", " ") : "MESSAGE NOT FOUND") + "\n\n");
				return StatusCode(512, new
				{
					result = false,
					message = "Classification report cannot be loaded."
				});
			}
		}
	}
}
