/*
 * Keeps a particle system's particles laid out along a quadratic Bezier curve, refreshed on every
 * late update through updateDisplay. Each pass sizes the particle buffer to MaxParticles and
 * resamples the curve into Precision points. When any curve position has changed, live particles
 * are moved so they keep their progress along the curve and their offset from it. New particles
 * are then emitted at random points along the curve, at a rate that grows with the curve's length.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
[ExecuteInEditMode]
[RequireComponent(typeof(ParticleSystem))]
public class BezierCurveParticle : GameElement
{
    [Header("Particles")]
    public ParticleSystem ParticleSystem;

    [Header("Bezier Curve")]
    public Vector3 StartPosition = new Vector3(0f, 0f);
    public Vector3 TargetPosition = new Vector3(10f, 10f);
    public Vector3 ControlPosition = new Vector3(10f, 0f);

    public int Precision = 20;
    public int MaxParticles = 1000;
    public float EmissionRate = 50f;
    public float EmissionRadius = 0.25f;

    /// <summary>
    /// Reused buffer for GetParticles and SetParticles; its length caps how many live particles can
    /// be read back and repositioned.
    /// </summary>
    private ParticleSystem.Particle[] m_particles;
    private Vector3 m_startPosition;
    private Vector3 m_targetPosition;
    private Vector3 m_controlPosition;
    private Vector3[] m_curve;
    private float m_curveDistance;
    private float m_timer;

    /// <summary>
    /// Scratch lists rebuilt on each curve change, holding each live particle's progress and offset
    /// from the old curve by particle index.
    /// </summary>
    private List<float> m_particlesProgress = new List<float>();
    private List<Vector3> m_particlesOffset = new List<Vector3>();

    public override bool HasLateRun
    {
        get
        {
            return true;
        }
    }

    public override void LateRun()
    {
        base.LateRun();

        updateDisplay();
    }

    private void computeBezierCurve()
    {
        // Resamples here only on first use or when Precision changed, using the cached positions;
        // a position change is handled by the block below.
        if (m_curve == null || m_curve.Length != Precision)
        {
            m_curve = new Vector3[Precision];
            Pankapu.Helper.Math.GetBezierPointsV3(m_startPosition, m_controlPosition, m_targetPosition, m_curve);
            m_curveDistance = Pankapu.Helper.Math.ComputeApproximativeBezierCurveLength(m_curve);
        }

        if (m_startPosition != StartPosition ||
            m_controlPosition != ControlPosition ||
            m_targetPosition != TargetPosition)
        {
            m_particlesProgress.Clear();
            m_particlesOffset.Clear();

            // Progress and offset are measured against the old curve before it is replaced, so
            // each particle ends at the same fraction of the new curve, shifted by the same
            // amount.
            int count = ParticleSystem.GetParticles(m_particles);
            for (int i = 0; i < count; i++)
            {
                float progress = getCurveProgress(m_particles[i].position);

                m_particlesOffset.Add(m_particles[i].position - getCurvePosition(progress));
                m_particlesProgress.Add(progress);
            }

            m_startPosition = StartPosition;
            m_controlPosition = ControlPosition;
            m_targetPosition = TargetPosition;
            Pankapu.Helper.Math.GetBezierPointsV3(StartPosition, ControlPosition, TargetPosition, m_curve);
            m_curveDistance = Pankapu.Helper.Math.ComputeApproximativeBezierCurveLength(m_curve);


            for (int i = 0; i < count; i++)
            {
                Vector3 constrainedPosition = getCurvePosition(m_particlesProgress[i]);
                Vector3 offset = m_particlesOffset[i];

                m_particles[i].position = constrainedPosition + offset;
            }
            ParticleSystem.SetParticles(m_particles, count);
        }
    }

    private void generateParticleArray()
    {
        if (m_particles == null || m_particles.Length != MaxParticles)
        {
            m_particles = new ParticleSystem.Particle[MaxParticles];
        }
    }

    private void updateDisplay()
    {
        // Generate particles array
        this.generateParticleArray();

        // Compute Bezier curve to fit to the new line
        this.computeBezierCurve();

        m_timer += Time.deltaTime;
        // This is a rate in particles per second: EmissionRate 50 on a curve 2 units long gives
        // 100, so a 0.016 s frame makes 1.6, emits 1 and leaves 0.006 s in m_timer.
        float waitTime = EmissionRate * m_curveDistance;
        int emissionCount = Mathf.FloorToInt(m_timer * waitTime);
        if (emissionCount > 0)
        {
            m_timer -= emissionCount / waitTime;
        }

        ParticleSystem.MainModule main = ParticleSystem.main;

        // Emit particles along line
        for (int i = 0; i < emissionCount; i++)
        {
            // getCurvePosition maps progress by length, so a uniform pick spreads emission evenly
            // along the curve.
            Vector3 centerPosition = getCurvePosition(UnityEngine.Random.Range(0f, 1f));
            Vector3 radiusOffset = UnityEngine.Random.insideUnitCircle * EmissionRadius;

            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
            emitParams.position = centerPosition + radiusOffset;
            // Start values are sampled from the main module's curves at random points, and
            // velocity is zeroed so particles stay where emitted.
            emitParams.startSize = main.startSize.Evaluate(UnityEngine.Random.Range(0f, 1f));
            emitParams.startLifetime = main.startLifetime.Evaluate(UnityEngine.Random.Range(0f, 1f));
            emitParams.startColor = main.startColor.Evaluate(UnityEngine.Random.Range(0f, 1f));
            emitParams.velocity = Vector3.zero;

            ParticleSystem.Emit(emitParams, 1);
        }
    }

    /// <summary>
    /// Returns the curve fraction nearest to a position: on the closest segment so far, it is the
    /// length walked to that segment plus the distance along it, over the total length. Ties keep
    /// the earlier segment; a curve with fewer than two points gives 0.
    /// </summary>
    private float getCurveProgress(Vector3 position)
    {
        float resultProgress = 0f;

        float distance = float.PositiveInfinity;

        float distanceSum = 0f;
        Vector3 prevPoint = m_curve[0];
        for (int i = 1; i < m_curve.Length; i++)
        {
            Vector3 point = m_curve[i];

            // Compute distance to the closing point between previous point and this one
            float segmentDistance = Vector3.Distance(point, prevPoint);
            Vector3 closePoint = Pankapu.Helper.Math.GetClosestPointOnLine(prevPoint, point, position, true);
            float currentDistance = Vector3.Distance(closePoint, position);
            if (currentDistance < distance)
            {
                float curveDistanceToTarget = Vector3.Distance(closePoint, prevPoint);
                resultProgress = (distanceSum + curveDistanceToTarget) / m_curveDistance;
                distance = currentDistance;
            }

            distanceSum += segmentDistance;
            prevPoint = point;
        }

        return resultProgress;
    }

    /// <summary>
    /// With segment lengths 1, 1 and 2 and progress 0.5 the target is 2; the first two segments
    /// reach exactly 2 without exceeding it, so the third returns its start with rate 0.
    /// Zero-length segments are never chosen, and a target at or past the end returns the last
    /// point.
    /// </summary>
    private Vector3 getCurvePosition(float progress)
    {
        float distanceSum = 0f;
        float distanceTarget = m_curveDistance * progress;
        Vector3 prevPoint = m_curve[0];
        for (int i = 1; i < m_curve.Length; i++)
        {
            Vector3 point = m_curve[i];

            // Compute distance to the closing point between previous point and this one
            float segmentDistance = Vector3.Distance(point, prevPoint);
            if (distanceSum + segmentDistance > distanceTarget)
            {
                float rate = (distanceTarget - distanceSum) / segmentDistance;
                return Vector3.Lerp(prevPoint, point, rate);
            }

            distanceSum += Vector3.Distance(point, prevPoint);
            prevPoint = point;
        }

        return m_curve[m_curve.Length-1];
    }
}
}
